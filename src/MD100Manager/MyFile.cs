/*
 * Helpers for a drag-and-drop target. They check that the drag carries a file list and take the
 * i-th dropped path from it. A path is accepted only if a file exists there and its extension is
 * .csv in any letter case.
 */
using System.IO;
using System.Windows.Forms;

namespace MD100Manager
{
    /// <summary>
    /// ドロップされたファイルの確認
    /// </summary>
    public class MyFile
    {
        //ドロップされたi番目のファイルのパス
        public string returnfilePath(DragEventArgs e, int i)
        {
            // A drag without a file list yields null here, so callers check isDropedFileAccessible
            // first; an index past the list's end throws.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            return files[i];
        }

        //CSVファイルかどうか
        public bool checkFileType(string path)
        {
            // File.Exists is false for a folder, so a folder named x.csv is rejected; ToLower lets
            // B.CSV pass.
            return File.Exists(path) && Path.GetExtension(path).ToLower() == ".csv";
        }

        //ファイルがドロップされているか
        public bool isDropedFileAccessible(DragEventArgs e)
        {
            return e.Data.GetDataPresent(DataFormats.FileDrop);
        }
    }
}
