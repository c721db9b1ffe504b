// Stand-in for the reader maker's converter MS3_DB.exe, which the program runs as
//   MS3_DB.exe "<out .csv>" "<in .IDX>"
// The IDX holds one 6-byte entry per record: uint32 little-endian byte offset into the DAT
// beside it (same path, extension DAT in the same letter case as the IDX's), then uint16
// little-endian length. The CSV gets a header line with one name (1, 2, 3...) per field of the
// widest record (commas inside double quotes do not split), then each record's bytes unchanged
// (Shift_JIS or UTF-8 alike), its own trailing CR/LF removed, ending in CRLF. No records: the
// header line is empty. If the IDX or DAT cannot be read, no CSV is written and the exit code
// is 1 (2 for wrong arguments).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MS3_DB
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: MS3_DB.exe <out.csv> <in.IDX>");
                return 2;
            }
            string csvPath = args[0];
            string idxPath = args[1];
            try
            {
                byte[] idx = File.ReadAllBytes(idxPath);
                byte[] dat = File.ReadAllBytes(DatPath(idxPath));
                if (idx.Length % 6 != 0)
                {
                    throw new InvalidDataException("IDX length is not a multiple of 6");
                }

                var records = new List<byte[]>();
                int widest = 0;
                for (int i = 0; i < idx.Length; i += 6)
                {
                    long offset = BitConverter.ToUInt32(idx, i);
                    int length = BitConverter.ToUInt16(idx, i + 4);
                    if (offset + length > dat.Length)
                    {
                        throw new InvalidDataException("IDX entry " + (i / 6) + " points past the end of the DAT");
                    }
                    while (length > 0 && (dat[offset + length - 1] == '\r' || dat[offset + length - 1] == '\n'))
                    {
                        length--;
                    }
                    byte[] record = new byte[length];
                    Array.Copy(dat, offset, record, 0, length);
                    records.Add(record);
                    widest = Math.Max(widest, FieldCount(record));
                }

                var csv = new MemoryStream();
                var header = new StringBuilder();
                for (int n = 1; n <= widest; n++)
                {
                    header.Append(n == 1 ? "" : ",").Append(n);
                }
                header.Append("\r\n");
                byte[] headerBytes = Encoding.ASCII.GetBytes(header.ToString());
                csv.Write(headerBytes, 0, headerBytes.Length);
                foreach (byte[] record in records)
                {
                    csv.Write(record, 0, record.Length);
                    csv.WriteByte((byte)'\r');
                    csv.WriteByte((byte)'\n');
                }
                File.WriteAllBytes(csvPath, csv.ToArray());
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("MS3_DB: " + e.Message);
                return 1;
            }
        }

        // The DAT beside the IDX: "DAT" taking the case of each letter of the IDX's extension.
        private static string DatPath(string idxPath)
        {
            string ext = Path.GetExtension(idxPath).TrimStart('.');
            var dat = new StringBuilder(".");
            for (int i = 0; i < 3; i++)
            {
                bool lower = i < ext.Length && char.IsLower(ext[i]);
                dat.Append(lower ? char.ToLowerInvariant("DAT"[i]) : "DAT"[i]);
            }
            return Path.ChangeExtension(idxPath, dat.ToString());
        }

        // Commas outside double quotes, plus one. Safe on Shift_JIS and UTF-8 bytes: neither
        // encoding uses the bytes of '"' or ',' inside a multi-byte character.
        private static int FieldCount(byte[] record)
        {
            int fields = 1;
            bool quoted = false;
            foreach (byte b in record)
            {
                if (b == '"')
                {
                    quoted = !quoted;
                }
                else if (b == ',' && !quoted)
                {
                    fields++;
                }
            }
            return fields;
        }
    }
}
