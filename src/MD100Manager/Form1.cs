/*
 * Main window of a desktop tool for a removable USB device: it looks for the device among
 * removable drives through WMI, mirrors the connected or disconnected state across its buttons,
 * labels, tabs and tray menu, and keeps user choices in application settings. DriveDetector events
 * drive the connection. Arrival is subscribed in the constructor and removal in Form1_Load. When a
 * drive holding TARGET.TXT arrives while the window is minimized, a CSV export runs automatically
 * to a numbered file derived from the saved output path. Global hotkeys registered at load arrive
 * in WndProc, where the backup hotkey runs MAINTE.vbs to make a ZIP on the desktop. Static flags
 * and the match-record table are shared by the whole class.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Management;
using System.Runtime.InteropServices;
using System.Linq;
using Dolinay;

namespace MD100Manager
{
    public partial class Form1 : Form
    {
        //ホットキーID
        private const int HK_ID_FORMAT_QUICK = 257;
        private const int HK_ID_FORMAT_FULL = 258;
        private const int HK_ID_MAKE_BACKUPFILE = 514;
        /// <summary>
        /// Windows posts 0x0312 when a hotkey registered with RegisterHotKey is pressed, and the
        /// message's WParam carries the ID that was registered; WndProc compares it against these
        /// IDs.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;

        //ピッキング照合用データ（ハッシュテーブル）
        private const int MAX_MATCH_HASH_NUM = 30000;
        private const int MAX_MATCH_NODE_NUM = 60000;
        /// <summary>
        /// Computed once when the type is initialized; with Pack = 1 the fields of matchRec add up
        /// with no padding: 4 + 2 + 1 + 1 + 4 + 1 = 13 bytes.
        /// </summary>
        private static readonly int MATCH_REC_SIZE = Marshal.SizeOf(typeof(matchRec));
        private const int DELETE_ON = 1;
        private const int CRYPT_E_HASH_VALUE = -1;
        private const int TBSIMP_E_HASH_TABLE_FULL = -2;

        private const uint UI_CHARENC_UTF8 = 1;
        private const int MAX_LEN_KEY = 1024;
        //MYSETUP 1行目のDB関連データ付加の位置
        private const int ADD_DB_REL_DATA_POS = 12;

        /// <summary>
        /// These flags are static, so every Form1 instance sees the same values; Form1_Load sets
        /// str_NowScanMode_s from the radio button whose text is "0".
        /// </summary>
        private static bool b_NowConnectState_s = false;
        private static bool b_MS3690_s = false;
        private static bool b_MD80xBC_s = false;
        private static bool b_DispSetting3TabState_s = false;
        private static bool b_DispPickingTabState_s = false;
        private static bool b_PickingAppConnect_s = false;
        private static bool b_AddDbRelDataAppConnect_s = false;
        private static bool b_NIPPOMachineConnect_s = false;
        private static bool b_DBEncode_s = false;
        private static bool b_FormLoadState_s = false;
        private static int i_DB_Enc_s = 0;
        private static int i_Reading_Enc_s = 0;
        private static int i_AddPickingDataNum_s = 0;
        private static string s_SupportManagerVer_s = "";
        private static string str_NowScanMode_s = "0";
        /// <summary>
        /// Fixed table of MAX_MATCH_NODE_NUM (60000) records, allocated when the type is first
        /// used.
        /// </summary>
        private static matchRec[] sta_Match_s = new matchRec[MAX_MATCH_NODE_NUM];
        /// <summary>
        /// Starts at MAX_MATCH_HASH_NUM (30000), the first index past that many leading entries of
        /// the 60000-entry array.
        /// </summary>
        private static int i_NextNotUseCollisionNodeNo_s = MAX_MATCH_HASH_NUM;

        /// <summary>
        /// Created in the constructor with this form as its owner; both drive event handlers hang
        /// off it.
        /// </summary>
        private DriveDetector driveDetector = null;
        private MyFile myFile = new MyFile();

        /// <summary>
        /// modKey is a Win32 MOD_ bit mask: Alt = 1, Ctrl = 2, Shift = 4. So 3 means Alt+Ctrl and 7
        /// means Alt+Ctrl+Shift in Form1_Load.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int modKey, int key);
        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public Form1()
        {
            // Controls must exist before DriveDetector is attached, because OnDriveArrived writes
            // to comboBox1 and textBox1.
            InitializeComponent();

            //ドライブ検出（接続時）
            driveDetector = new DriveDetector(this);
            // Only arrival is hooked here; DeviceRemoved is added in Form1_Load, so a removal
            // before the form loads is not handled.
            driveDetector.DeviceArrived += new DriveDetectorEventHandler(OnDriveArrived);
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so the message is processed normally before the hotkey
            // check.
            base.WndProc(ref m);

            // Of the hotkey IDs registered in Form1_Load, only HK_ID_MAKE_BACKUPFILE is acted on
            // in this method.
            if (m.Msg == WM_HOTKEY && (int)m.WParam == HK_ID_MAKE_BACKUPFILE)
            {
                MakeBackupFile();
            }
        }

        //バックアップファイル作成
        #region バックアップ作成

        public void MakeBackupFile()
        {
            DateTime dtNow = DateTime.Now;
            // The name is "BACK_" followed by a six-digit date, an underscore and a six-digit
            // time, so two backups in the same second get the same name.
            string backupName = "BACK_" + dtNow.ToString("yyMMdd_HHmmss");

            //バックアップ用スクリプトを非表示で実行
            Process proc = new Process();
            // CScript is started by name, so it is found through the system search path rather
            // than a fixed folder.
            proc.StartInfo.FileName = "CScript";
            // The script path is taken from the program's folder. Quotes are stripped from the
            // drive text so that it cannot end its quoted argument early. The backup name has no
            // spaces and needs no quotes.
            proc.StartInfo.Arguments = "\"" + AppDomain.CurrentDomain.BaseDirectory + "\\MAINTE.vbs\" \"" + comboBox1.Text.Replace("\"", "") + "\" " + backupName + " ZIP ZIP";
            // Hidden window style keeps the script's console out of sight while it runs.
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            proc.Start();

            //終了するまで待機
            while (!proc.WaitForExit(1000))
            {
            }

            // The polling loop above blocks the UI thread until the script exits. Exit code 0 is
            // the only success test; the ZIP's presence on the desktop is not checked.
            if (proc.ExitCode == 0)
            {
                DialogResult ret = CustomMessageBox.Show(this, "バックアップファイルをデスクトップに作成しました。\n\n  ファイル名称：" + backupName + ".ZIP\n\nバックアップファイルを開きますか？", "バックアップ", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (ret == DialogResult.Yes)
                {
                    // The quoted desktop path is handed to the shell, which opens the ZIP with
                    // whatever program is associated with it.
                    Process.Start("\"" + Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + backupName + ".ZIP\"");
                }
            }
            else
            {
                CustomMessageBox.Show(this, "バックアップファイルの作成に失敗しました。", "バックアップ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Close releases the Process object's resources after its exit code has been read.
            proc.Close();
        }
        #endregion

        //タスクトレイに格納する処理
        #region タスクトレイ格納処理

        private void button1_Click(object sender, EventArgs e)//タスクトレイに格納するボタン
        {
            //クリック時にテキストボックスが空かどうか判定を実施
            if (textBox1.Text != "")
            {
                // An empty output path blocks tray mode, because the automatic export in
                // OnDriveArrived builds its file name from textBox1.
                DialogResult ret2 = CustomMessageBox.Show(this, "タスクトレイに格納し自動出力待機しますか？\n\n" + "※本体を接続するたびに読み取りデータを自動でCSV出力します", "自動出力待機", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (ret2 == DialogResult.No)
                {//「いいえ」が選択された時
                    return;
                }
                // Minimizing raises ClientSizeChanged, and Form1_ClientSizeChanged then calls
                // InitTray to hide the window and show the tray icon.
                this.WindowState = FormWindowState.Minimized;

            }
            else
            {
                CustomMessageBox.Show(this, "出力先が指定されていません。", "自動出力待機", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        //ボタンを押して自動抽出プログラムが動作しているとき終了しようとすると警告メッセージを表示するメソッド
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The tray icon is hidden before the prompt, so it is also hidden when the user
            // cancels the close.
            notifyIcon1.Visible = false;
            // Application.Exit, called from the tray exit item and from a failed load, closes
            // without asking again; any other close reason asks.
            if (e.CloseReason != CloseReason.ApplicationExitCall)
            {
                DialogResult ret = CustomMessageBox.Show(this, "終了しますか？", "終了", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (ret == DialogResult.Yes)//「はい」が選択された時
                {
                }

                else if (ret == DialogResult.No)
                {//「いいえ」が選択された時
                    // Cancelling keeps the form open.
                    e.Cancel = true;
                }

            }
        }

        //下記最小化時の処理
        private void Form1_ClientSizeChanged(object sender, EventArgs e)//参考：http://www.atmarkit.co.jp/ait/articles/0612/12/news121.html
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                // Any resize that leaves the window minimized sends it to the tray, whether from
                // button1_Click or the title bar.
                InitTray();
            }
        }

        //ウィンドウを隠しタスクトレイのアイコンを表示（open_EXEで元に戻す）
        private void InitTray()
        {
            // Hiding the form also removes it from the taskbar; open_EXE reverses both steps.
            this.Visible = false;
            notifyIcon1.Visible = true;
        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)//ダブルクリック時
        {
            // Double-clicking the tray icon restores the window through the same path as the
            // Settings menu item.
            this.open_EXE();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Any exception during start-up falls through to the catch at the end, which shows the
            // message and exits the application.
            try
            {

                //ドライブ検出（インスタンス読み込み）
                driveDetector.DeviceRemoved += new DriveDetectorEventHandler(DriveRemoved);

                //ホットキー検出
                RegisterHotKey(this.Handle, 1, 1, 'Q');    // Altと同時にQキーが押されたときに登録したハンドラを呼び出す
                // Each call binds a key combination to this window's handle, so WM_HOTKEY messages
                // arrive in WndProc; the return values are not checked.
                RegisterHotKey(this.Handle, HK_ID_FORMAT_QUICK, 3, 'F'); // 257Alt + Ctrlと同時にFキー（クイック）が押されたとき              
                RegisterHotKey(this.Handle, HK_ID_FORMAT_FULL, 7, 'F');  // 258Alt + Ctrl + Shiftと同時にFキー（フル）が押されたとき
                RegisterHotKey(this.Handle, HK_ID_MAKE_BACKUPFILE, 7, 'B');   //514 Alt + Ctrl + Shiftと同時にBキー（バックアップ格納）が押されたとき

                //設定初期化
                Properties.Settings.Default["MD100Ver"] = "0.0.0";
                // These two settings are overwritten on every start, so values saved by an earlier
                // run are not kept.
                Properties.Settings.Default["Settingtxt1"] = "00000000000000000000000000000000";
                Properties.Settings.Default.Save();

                //拡張設定(ダークレッド設定)、拡張設定、ピッキング製造(登録) の表示
                DispSetting3Tab(false);
                DispPickingTab(false);

                changeupdown2();
                changeupdown1();

                //スキャンモードのNoneのラジオボタンの初期化
                foreach (Control c in this.Group5.Controls)
                {
                    // Only RadioButton children of Group5 are checked; other controls give null
                    // from the as-cast and are skipped.
                    RadioButton rb = c as RadioButton;

                    if (rb != null)
                    {
                        if (rb.Text == "0")
                        {
                            rb.Checked = true;
                            str_NowScanMode_s = rb.Text;
                            break;
                        }
                    }
                }

                // Runs at load whether or not a device is present; USBsyutoku calls it again after
                // a device is found.
                setupread();

                //ドライブセレクトリストを文字を変更できないように設定
                comboBox1.DropDownStyle = ComboBoxStyle.Simple;

                //MD100モード初期化
                comboBox2.SelectedIndex = Properties.Settings.Default.MD100Mode;

                //起動時に医療データドラッグ可能な状態にする
                pictureBox3.AllowDrop = true;

                //DB整形　変換フォーマットファイル名テキスト非編集
                this.textBox3.ReadOnly = true;


                //格納時にタスクバー非表示
                this.Activate();
                // The tray icon stays hidden until the window is minimized.
                notifyIcon1.Visible = false;

                //数字ボックスの端の数字が押せるテキストボックス欠損していた部分を補足
                ((TextBox)numericUpDown1.Controls[1]).MaxLength = 3;
                ((TextBox)numericUpDown2.Controls[1]).MaxLength = 3;
                ((TextBox)numericUpDown3.Controls[1]).MaxLength = 3;
                ((TextBox)numericUpDown4.Controls[1]).MaxLength = 3;

                //追加レコードチェックボックスの読み込み
                checkBox2.Checked = Properties.Settings.Default.DBMakeAdd;
                // Both check boxes are restored from saved settings before drive detection, so
                // later handlers start from the saved state.
                checkBox1.Checked = Properties.Settings.Default.DBMake1Line;

                //リストボックスにUSBを表示する処理
                USBsyutoku();

                string Driveset = Properties.Settings.Default.Drive;//ドライブの情報読み込み
                // The text "0" marks that no drive has been saved; any other value is placed in
                // the drive box.
                if (Driveset != "0")//保存情報があるとき
                {
                    comboBox1.Text = Properties.Settings.Default.Drive;//ドライブ指定
                }

                textBox1.Text = Properties.Settings.Default.SaveFile;

                // Falls back to Data.csv on the desktop when no output file has been saved.
                if (textBox1.Text == "")
                {
                    //指定フォルダー名で初期化
                    textBox1.Text = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\Data.csv";//出力先の保存情報を読み込む
                }

                //ラジオボタンで選択したファイル分け出力モードの際の呼び出し情報
                int DBMakeFileNum = Properties.Settings.Default.CSVDBCONVERTMode;

                // Mode 0 shows groupBox6 and labels button29 as reading CSV; any other value hides
                // groupBox6 and turns button29 into a convert-and-save button.
                if (DBMakeFileNum == 0)
                {
                    button29.Visible = true;
                    groupBox6.Visible = true;
                    button29.Text = "CSV読み込み";
                }
                else
                {
                    button29.Visible = true;
                    groupBox6.Visible = false;
                    button29.Text = "変換して保存";
                }

                //EXCEL出力方式
                int DBMakeView = Properties.Settings.Default.Datasiwake;

                // Each of these switches treats a stored value other than 0 or 1 as its default
                // (0).
                switch (DBMakeView)
                {
                    case 0:
                        this.rdBtn通常.Checked = true;
                        break;
                    case 1:
                        this.rdBtnファイル別.Checked = true;
                        break;
                    default:
                        this.rdBtn通常.Checked = true;
                        break;
                }

                //レコード行数かどうかのチェックボックス（情報）
                int ch_DBMakeLine = Properties.Settings.Default.SetDataNo;

                switch (ch_DBMakeLine)
                {
                    case 0:
                        this.chkBox行番号付加.Checked = false;
                        break;
                    case 1:
                        this.chkBox行番号付加.Checked = true;
                        break;
                    default:
                        this.chkBox行番号付加.Checked = false;
                        break;
                }

                //照合情報出力無しのチェックボックス（情報）
                int ch_DBMakeNoKangou = Properties.Settings.Default.huyoucheck;

                switch (ch_DBMakeNoKangou)
                {
                    case 0:
                        this.chkBox照合情報出力なし.Checked = false;
                        break;
                    case 1:
                        this.chkBox照合情報出力なし.Checked = true;
                        break;
                    default:
                        this.chkBox照合情報出力なし.Checked = false;
                        break;
                }

                //CSVからの読み込み後に読み取りデータ（カウンタ除く）を初期化するかどうかのチェックボックス（情報）
                int ch_Init = Properties.Settings.Default.TxtDeletecsvimport;

                switch (ch_Init)
                {
                    case 0:
                        this.chkBox読み取りデータ初期化.Checked = false;
                        break;
                    case 1:
                        this.chkBox読み取りデータ初期化.Checked = true;
                        break;
                    default:
                        this.chkBox読み取りデータ初期化.Checked = false;
                        break;
                }

                int Mode = Properties.Settings.Default.MD100Mode;//接続時の読込方法読込呼出
                // Mode 0 forces the normal output option, disables the per-file option and the
                // no-match-output box, and also stores huyoucheck as 0 so the setting matches the
                // cleared box.
                if (Mode == 0)
                {
                    this.rdBtn通常.Checked = true;
                    rdBtnファイル別.Enabled = false;
                    chkBox照合情報出力なし.Checked = false;
                    chkBox照合情報出力なし.Enabled = false;
                    // Writing through the string indexer and then Save persists the change right
                    // away.
                    Properties.Settings.Default["huyoucheck"] = 0;
                    Properties.Settings.Default.Save();
                }
                else
                {
                    rdBtnファイル別.Enabled = true;
                    chkBox照合情報出力なし.Enabled = true;
                }
                //読込時にデータ照合を行ったときにcsvを出力
                int ch_MakePickingData = Properties.Settings.Default.MakePickingData;
                // Saved values other than 0 or 1 leave checkBox3 cleared.
                switch (ch_MakePickingData)
                {
                    case 0:
                        this.checkBox3.Checked = false;
                        break;
                    case 1:
                        this.checkBox3.Checked = true;
                        break;
                    default:
                        this.checkBox3.Checked = false;
                        break;
                }


                int sn_gyou = 1;
                // The CSV column setting is reset to 1 on every start and mirrored into
                // numericUpDown5.
                Properties.Settings.Default["readcsvretu"] = sn_gyou;
                Properties.Settings.Default.Save();
                numericUpDown5.Value = sn_gyou;//CSVの読込ボックスに戻し値を記入
                // Sets the same mode selection as earlier in this method, again from the saved
                // MD100Mode.
                comboBox2.SelectedIndex = Properties.Settings.Default.MD100Mode;//CSV読込方法初期化

                chkBox日時合わせ.Checked = false;//コンテナの内容を読み込むときにPCのシステム時間日時合わせ初期化

                // Single selection in these grids means the current row is the only selected row.
                this.dataGridView3.MultiSelect = false;
                this.dataGridView5.MultiSelect = false;
                this.dataGridView6.MultiSelect = false;

                // SetFormLoadState
                SetFormLoadState();
            }
            catch (Exception ex)
            {
                //MD100に接続プログラム内のデバイス情報読み取りでエラーが起きた場合は処理をやめ終了する
                CustomMessageBox.Show(this, "起動に失敗しました。再起動を行なってください。\n" +
                    ex.Message + "\n\n" + "※自動起動を設定しているときは自動起動せず手動で起動するようにしてください",
                    "起動", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Exiting through Application.Exit skips the close prompt in Form1_FormClosing.
                Application.Exit();
            }
        }

        //////////////終了ボタン押したときの処理
        private void 常駐終了ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //終了確認メッセージを表示
            DialogResult ret = CustomMessageBox.Show(this, "終了しますか？", "終了", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // On Yes the icon is hidden first, then Application.Exit closes without a second
            // prompt because the close reason is ApplicationExitCall.
            if (ret == DialogResult.Yes)//「はい」が選択された時
            {
                notifyIcon1.Visible = false;
                Application.Exit();
            }
        }

        private void open_EXE()
        {

            // Visible must be restored before the state change, because InitTray hid the form.
            this.Visible = true;

            // The tray icon is hidden only when the form was minimized; a form that was merely
            // hidden keeps its tray icon.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
                notifyIcon1.Visible = false;

            }
            // Brings the restored window to the front.
            this.Activate();
        }


        private void 設定ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.open_EXE();
        }

        //接続解除ボタン（日時ファイル作成後にドライブを取り外す）
        private void button31_Click(object sender, EventArgs e)
        {
            // The date-time file is written to the device before ejecting, while the drive is
            // still mounted.
            MakeDateTimeInfFile();

            // The drive letter comes from comboBox1, so the eject uses whichever drive is
            // currently selected there.
            if (RemoveDriveByLetter.RemoveDriveTools.RemoveDrive(comboBox1.Text))
            {
                CustomMessageBox.Show(this, "接続を解除しました。\n\n本体をPCから取り外すことができます。", "接続解除", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                CustomMessageBox.Show(this, "接続解除に失敗しました。\n\n本体を使用しているファイルやフォルダを閉じてから再度実行してください。", "接続解除", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //切断解除ボタン
        private void 接続解除ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The tray menu item reuses the button handler, so both paths behave the same.
            button31_Click(sender, e);
        }
        #endregion

        /////////手動接続ボタン//////
        #region　手動接続
        private void button4_Click(object sender, EventArgs e)
        {
            //ストレージ消してみる
            comboBox1.Items.Clear();

            //USBの検出処理
            int notFound = USBsyutoku();

            // USBsyutoku returns 1 when no matching removable drive put the form into the
            // connected state.
            if (notFound == 1)
            {
                //手動検出する
                DialogResult ret = CustomMessageBox.Show(this, "接続されたドライブを見つけることができませんでした。\n\n" +
                "手動で検索しますか？", "接続検索",
               MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (ret == DialogResult.Yes)//「はい」が選択された時
                {
                    // Manual search is offered only after automatic detection fails, and No is the
                    // default button.
                    deviceChange();
                }
            }
        }
        #endregion

        //USB接続情報を取得する処理（引数なし返り値あり）
        #region USB検索メソッド


        private int USBsyutoku()
        {
            /////接続状態の取りだし WMIを使用///////////////////////////////

            string q = "select * from Win32_LogicalDisk where DriveType=2";
            // DriveType = 2 in Win32_LogicalDisk selects removable disks only, so fixed, network
            // and optical drives are never listed.
            SelectQuery query = new SelectQuery(q);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            int num = 0;
            string DriveStr = "0";

            // Drives are visited in WMI order, and the loop stops at the first one that matches.
            foreach (ManagementObject drive in searcher.Get())
            {
                ///////////////////////////////////////////////////////

                //ドライブ情報の取得
                DriveStr = drive["DeviceID"].ToString();
                // num counts every removable drive visited up to and including the match;
                // USBsyutoku later uses it as a list index.
                num++;

                //ドライブのサイズが規定範囲内か、必要なファイルがあるか探す
                DriveInfo inf = new DriveInfo(DriveStr);//ドライブ名を取得

                //ドライブにメディアが挿入されているか調べる
                if (inf.IsReady)
                {

                    // A ready drive matches when it holds MYSETUP.txt or TARGET.txt, or when its
                    // total size is strictly between 40,000,000 and 150,000,000 bytes; the file
                    // names are tried on the drive's root path, such as "E:\".
                    if (
                    //MD101
                      (System.IO.File.Exists(inf.ToString() + @"MYSETUP.txt") ||
                    //MD150
                      System.IO.File.Exists(inf.ToString() + @"TARGET.txt")) ||
                    //MD101より先に容量大きい製品はないと思うので念のため

                    //MD101
                      (inf.TotalSize > 40000000L &&
                    //MD150
                      inf.TotalSize < 150000000L)

                     )
                    {
                        ////////////////UI更新/////////////////////////
                        comboBox1.Items.Clear();
                        // The list is reduced to the matched drive alone; its text is also saved
                        // as the Drive setting further down.
                        comboBox1.Items.Add(DriveStr);//ワークポイント
                        comboBox1.Text = DriveStr;//ワークポイント
                        label2.Text = "接続済み...";
                        label2.ForeColor = Color.Black;
                        mD100ドライブを開くToolStripMenuItem.Enabled = true;
                        mD100の検索ToolStripMenuItem.Enabled = false;
                        button4.Enabled = false;
                        button5.Enabled = true;
                        button16.Enabled = true;
                        button17.Enabled = true;
                        btnSet3Reserve.Enabled = true;
                        //CSV出力先が設定されているかどうかにより出力ボタンの活性状態を設定
                        if (textBox3.Text != "" && dataGridView3.Rows.Count > 0)
                            button25.Enabled = true;
                        button31.Enabled = true;
                        接続解除ToolStripMenuItem.Enabled = true;
                        button34.Enabled = true;

                        //ドライブ開いたパソコン本体の情報表示
                        long gb = inf.TotalFreeSpace / (1024 * 1024);
                        // Sizes are whole megabytes (integer division by 1,048,576), and these
                        // label texts are then parsed back for the percentage and the progress
                        // bar.
                        label10.Text = (inf.TotalSize / (1024 * 1024)).ToString();
                        label6.Text = gb.ToString();
                        // Percentage used, rounded: for 100 MB total and 25 MB free, (100 − 25) /
                        // 100 × 100 gives 75.
                        label4.Text = Math.Round(((Convert.ToDouble(label10.Text.ToString()) - Convert.ToDouble(label6.Text.ToString())) / Convert.ToDouble(label10.Text.ToString()) * 100)).ToString();/////メーター初期化
                        progressBar1.Maximum = Convert.ToInt32(label10.Text.ToString());/////メーター初期化
                        // The bar's maximum is the total MB and its value the used MB, so it fills
                        // in step with the percentage.
                        progressBar1.Value = Convert.ToInt32(label10.Text.ToString()) - Convert.ToInt32(label6.Text.ToString());/////メーター初期化
                        pictureBox1.Image = global::MD100Manager.Properties.Resources.USB接続_96x96;

                        pictureBox1.Cursor = System.Windows.Forms.Cursors.Default;

                        // The picking controls are enabled only when the picking app check passes;
                        // DispPickingTab(true) runs either way.
                        if (IsConnectPickingApp() == true)
                        {
                            radioButton29.Enabled = true;
                            label62.Enabled = true;
                            checkBox3.Enabled = true;
                        }
                        DispPickingTab(true);

                        //引数切替　MD100に接続されましたを行わないようにする処理
                        Properties.Settings.Default["first"] = 1;
                        Properties.Settings.Default.Save();

                        Properties.Settings.Default["Drive"] = comboBox1.Text;//ワークポイント
                        Properties.Settings.Default.Save();

                        // The device's setup files are read only after the Drive setting holds the
                        // new letter.
                        txtsetupread();
                        setupread();

                        // MYSETUPを読んでから転送設定タブの表示を決める
                        DispSetting3Tab(true);

                        // 接続状態に変更
                        SetConnectState(true);

                        //文字コードUTF-8を選択していたら対応機種かを確認
                        if (rdbUTF8.Checked && !IsConnectDBEncodeModel())
                        {
                            // When UTF-8 is selected but the connected model doesn't pass the
                            // encoding check, the conversion format file is cleared, Shift-JIS is
                            // selected instead, and the convert button is disabled.
                            this.textBox3.Text = "";
                            this.rdbShiftJIS.Checked = true;
                            this.button25.Enabled = false;
                        }
                        // Only the first matching drive is taken, even when several removable
                        // drives qualify.
                        break;
                    }
                }
            }

            // The decision rests on the shared connection flag, which SetConnectState(true) sets
            // in the match branch.
            if (!GetConnectState())//条件に合致する機器が接続されていないとき
            {
                ////////////////UI更新/////////////////////////
                pictureBox1.Image = global::MD100Manager.Properties.Resources.USB切断_G_96x96;
                //↑起動画像をUSB切断Gへ変更

                pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
                DispSetting3Tab(false);
                DispPickingTab(false);
                label2.Text = "未接続...";
                label2.ForeColor = Color.Black;
                mD100ドライブを開くToolStripMenuItem.Enabled = false;
                mD100の検索ToolStripMenuItem.Enabled = true;
                button4.Enabled = true;
                button5.Enabled = false;
                button16.Enabled = false;
                button17.Enabled = false;
                btnSet3Reserve.Enabled = false;
                //DB整形　変換ボタンの活性状態を設定
                button25.Enabled = false;
                button31.Enabled = false;
                接続解除ToolStripMenuItem.Enabled = false;
                button34.Enabled = false;
                chkBox日時合わせ.Enabled = true;
                groupBox4.Enabled = true;
                label4.Text = "";
                label6.Text = "";
                label10.Text = "";
                progressBar1.Value = 0;

                SetConnectState(false);
                //文字コード切替は使用可で初期化
                groupBoxCsvEnc.Enabled = true;
                groupBoxEnc.Enabled = true;
                // ピッキング製造以下を無効化
                SetConnectPickingAppState(false);
                checkBox3.Enabled = false;
                radioButton29.Enabled = false;
                label62.Enabled = false;
                // 採用DBの原反保番登録を無効化
                SetConnectAddDbRelDataAppState(false);
                groupBox21.Enabled = false;
                linkLabel20.Enabled = false;
                checkBox2.Enabled = true;
                SetConnectNIPPOMachine(false);

                // Returns 1 after every control is put back into its disconnected state.
                return 1;
            }
            else
            {//候補が１つしかないため指定のみで接続可能なように
                // num − 1 is the matched drive's zero-based position among the drives visited. The
                // list holds only one item, so any position above 0 is out of range, and the empty
                // catch then ignores the failed selection.
                num = num - 1;

                /////////////検出したドライブをリストボックスに指定////////////////
                try
                {
                    comboBox1.SelectedIndex = num;
                }
                catch { }
                // Returns 0 when the form is in the connected state.
                return 0;
            }
        }
        #endregion

        #region フォーム操作
        ////下記ボタンに係るメソッド/////////////

        //出力先の参照ボタン
        private void button2_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();

            //ダイアログの設定
            dialog.FileName = "DATA.csv";
            if (textBox1.Text != "")
            {
                // The dialog opens in the folder of the current output file, or on the desktop
                // when no path is set.
                dialog.InitialDirectory = Path.GetDirectoryName(textBox1.Text);//一度起動したときの履歴を読み込む
            }
            else
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);//初期位置をとりあえずデスクトップに指定
            }
            dialog.Filter = "CSVファイル(*.csv)|*.csv;|すべてのファイル(*.*)|*.*";
            dialog.FilterIndex = 1;
            dialog.Title = "保存先のファイルを選択してください";
            dialog.RestoreDirectory = true;
            // The user must confirm before an existing file is chosen, and the chosen path only
            // goes into textBox1; nothing is written here.
            dialog.OverwritePrompt = true;//既存のファイル選択した場合の警告メッセージ表示
            dialog.CheckPathExists = true;//存在しないパスが指定された場合の警告メッセージ表示

            ////ダイアログを表示する////
            if (dialog.ShowDialog() == DialogResult.OK)//OK押されたとき
            {
                textBox1.Text = dialog.FileName;//出力先を示すテキストボックスにフォルダ名とファイル名を格納
            }
            ////ダイアログを表示する////
        }

        //接続済みの機器から呼び出すボタン
        private void button3_Click(object sender, EventArgs e)
        {

            OpenFileDialog dialog = new OpenFileDialog();

            //ダイアログの設定
            dialog.FileName = "TARGET.TXT";
            // The dialog starts at the drive shown in comboBox1.
            dialog.InitialDirectory = comboBox1.Text;
            dialog.Filter = "すべてのファイル(*.*)|*.*";
            dialog.FilterIndex = 2;
            dialog.Title = "開くファイルを選択してください";
            dialog.RestoreDirectory = true;
            dialog.CheckFileExists = true;//存在しないパスを指定した場合エラーを表示
            dialog.CheckPathExists = true;//存在しないパスが指定された場合の警告メッセージ表示

            ////ダイアログを表示する////
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Only the file name is kept, not its folder, and textBox2_TextChanged_1 saves it
                // as SaveTXT.
                string fn = Path.GetFileName(dialog.FileName);//ファイル名の取得
                textBox2.Text = fn;//取得したファイル名を入力
            }

        }

        //保存先テキストボックスに手入力での情報入力が行われたとき
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // Every change, including each keystroke and the temporary numbered name set by
            // OnDriveArrived, is saved to SaveFile right away.
            Properties.Settings.Default["SaveFile"] = textBox1.Text;
            Properties.Settings.Default.Save();

        }
        //読込対象テキストボックスに手入力での情報入力が行われたとき
        private void textBox2_TextChanged_1(object sender, EventArgs e)
        {
            // Each change to the target file name is saved right away.
            Properties.Settings.Default["SaveTXT"] = textBox2.Text;
            Properties.Settings.Default.Save();


        }
        #endregion

        //////自動連携等の処理
        #region デバイスアタッチ時処理
        /// <summary>
        /// 自動起動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDriveArrived(object sender, DriveDetectorEventArgs e)
        {

            //MD100のTARGET.TXTを認識する
            if (System.IO.File.Exists(e.Drive + @"TARGET.TXT"))
            {
                string driveName = e.Drive;
                // DriveDetector reports the drive as "E:\"; stripping the backslash gives "E:",
                // the form comboBox1 and DriveRemoved expect.
                driveName = driveName.Replace(@"\", "");//\がついていると次の判定に支障があるため削除

                //接続済み判定
                if (GetConnectState())
                {//既に接続している場合
                    // Only one device is handled at a time; a second device is rejected while the
                    // first is still connected.
                    CustomMessageBox.Show(this, "既に別の本体が接続済みです。\n接続済み本体の接続解除後に再接続してください。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    // The newly arrived drive is ejected, and the short pause gives the eject time
                    // to finish before the handler returns.
                    RemoveDriveByLetter.RemoveDriveTools.RemoveDrive(driveName);//接続したい場合処理を中断接続切る
                    Thread.Sleep(500);
                }
                else
                {///接続処理までの動作
                    // The drive list is rebuilt to hold only the new drive, and the letter is
                    // saved so it is restored on the next start.
                    comboBox1.Text = "";
                    comboBox1.Items.Clear();
                    comboBox1.Items.Add(driveName);//ワークポイント
                    comboBox1.Text = driveName;
                    Properties.Settings.Default["Drive"] = comboBox1.Text;
                    Properties.Settings.Default.Save();

                    // The automatic export runs only while the window is minimized, that is, in
                    // tray mode; an open window just records the drive.
                    if (this.WindowState == FormWindowState.Minimized)//Windows最小化状態でも処理を可能に
                    {
                        //格納されていても保存するように変更
                        this.Activate();//接続したとき画面保存を前の状態に戻すことで画面変化が目立たないように動作する（ただし最小化になると動作しない）

                        string basePath = textBox1.Text;//表示テキストボックスの現在値を保存しておく

                        //output
                        int len = basePath.Length;//テキストボックスの保存ファイル名から.csvを取りだし_[最大数字] 0001122.csv→0001122_うえで取った数字＋1.csv

                        // The last four characters are dropped on the assumption that they are
                        // ".csv"; a path shorter than four characters makes Substring throw.
                        basePath = basePath.Substring(0, len - 4);

                        //overlap
                        DateTime dtToday = DateTime.Today;
                        // The date text is "yyyyMMdd" whatever the current culture's format.
                        string today = dtToday.ToString("yyyyMMdd");

                        //汎用連番数字
                        int i = 0;
                        // The loop tries suffixes _0, _1, … until it finds a free name: if base +
                        // date + "_0.csv" and "_1.csv" already exist, i stops at 2.
                        while (true)
                        {
                            //outプット005.csvが存在する場合
                            if (System.IO.File.Exists(basePath + today + "_" + i.ToString() + ".csv"))
                            {
                                i++;//既存が存在するときには切り上げて繰り上げ指定し005から008まで存在しているケースでは9以上で出力される
                            }
                            else
                            {
                                // Clearing first and then setting the full name leaves textBox1
                                // holding exactly one numbered name; each change is also saved
                                // through textBox1_TextChanged.
                                textBox1.ResetText();//初期しないで元テキストボックスと比較を繰り返していると数字がどんどん増えて追加され作り過ぎてしまう
                                // The export routines below take their output path from textBox1,
                                // so the numbered name has to be in place before they run.
                                textBox1.Text = basePath + today + "_" + i.ToString() + ".csv";//存在しないとき値を代入
                                break;
                            }
                            //outプット005.csvが存在する場合
                        }

                        //csv出力（自動）
                        if (System.IO.File.Exists(comboBox1.Text + @"DELETE.TXT")
                            || System.IO.File.Exists(comboBox1.Text + @"TARGET.BIN")
                            )//apk2判定
                        {
                            // DELETE.TXT or TARGET.BIN on the drive selects the newer export
                            // routine; otherwise exporttext is used.
                            ExportCsv_APKVer3quick();//新型Mode
                        }
                        else
                        {
                            exporttext();//旧型
                        }

                        //自動保存作成したファイルのため初期値に戻す
                        textBox1.ResetText();
                        // After the export the original base name is put back and saved, so the
                        // next arrival counts from the same base again.
                        textBox1.Text = basePath + ".csv";
                        Properties.Settings.Default["SaveFile"] = textBox1.Text;
                        Properties.Settings.Default.Save();
                    }
                }
            }
        }
        #endregion

        ////自動連携等の切断を行ったときの処理
        #region デバイスデタッチ時処理

        /// <summary>
        /// 接続解除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DriveRemoved(object sender, DriveDetectorEventArgs e)
        {
            // comboBox1 holds the letter without a backslash, so one is appended before comparing
            // with the event's drive text; removals of other drives are ignored.
            if (this.comboBox1.Text + @"\" == e.Drive)
            {
                ////////////////UI更新/////////////////////////
                this.comboBox1.Items.Clear();
                this.pictureBox1.Image = global::MD100Manager.Properties.Resources.USB切断_G_96x96;
                this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
                DispSetting3Tab(false);
                DispPickingTab(false);
                label2.Text = "未接続...";
                label2.ForeColor = Color.Black;
                mD100ドライブを開くToolStripMenuItem.Enabled = false;
                mD100の検索ToolStripMenuItem.Enabled = true;
                button4.Enabled = true;
                button5.Enabled = false;
                button16.Enabled = false;
                button17.Enabled = false;
                btnSet3Reserve.Enabled = false;
                //DB整形　変換ボタンの活性状態を設定
                button25.Enabled = false;
                button31.Enabled = false;
                接続解除ToolStripMenuItem.Enabled = false;
                button34.Enabled = false;
                chkBox日時合わせ.Enabled = true;
                groupBox4.Enabled = true;
                label4.Text = "";
                label6.Text = "";
                label10.Text = "";
                progressBar1.Value = 0;

                groupBox16.Enabled = true;
                linkLabel18.Enabled = true;
                groupBox21.Enabled = true;
                linkLabel20.Enabled = true;
                // The connection flag is cleared here, so a later arrival is accepted by
                // OnDriveArrived.
                SetConnectState(false);
                groupBoxCsvEnc.Enabled = true;
                // ピッキング製造以下を無効化
                SetConnectPickingAppState(false);
                checkBox3.Enabled = false;
                radioButton29.Enabled = false;
                label62.Enabled = false;
                // 採用DBの原反保番登録を無効化
                SetConnectAddDbRelDataAppState(false);
                groupBox21.Enabled = false;
                linkLabel20.Enabled = false;
                checkBox2.Enabled = true;
                SetConnectNIPPOMachine(false);
            }
        }
        #endregion
    }

    /// <summary>
    /// Pack = 1 lays the fields out in declared order with no padding, which gives the 13-byte size
    /// stored in MATCH_REC_SIZE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct matchRec
    {
        public int i_CsvPos;
        public short sh_DataSize;
        public byte byte_Top;
        public byte byte_End;
        public int i_NextNode;
        public byte byte_fDelete;
    }

    /// <summary>
    /// Pairs a string with a uint encoding code of the same type as UI_CHARENC_UTF8.
    /// </summary>
    public struct stringEnc
    {
        public string str;
        public uint enc;
    }
}
