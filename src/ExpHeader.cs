/*
 * Parses the header of a classic export dump held in a byte array, then writes each later line
 * that contains TABLE or INDEX to the console with a trailing semicolon. One static cursor, rpos,
 * is shared by the constructor and both static line helpers. Newline-terminated ASCII fields come
 * through StringUntilNext0A, binary fields are read at the cursor, and the cursor is set to 128
 * and then to 2048 before the later sections. Because rpos is static, it is one position for every
 * instance and caller.
 */
using System;
using System.Text;

namespace OraDumpReader.Engine
{
    public class ExpHeader
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public static int rpos = 0;
        public byte Firstbyte;
        public int Environment_character_set;
        public string Export_version;
        public string Export_user_name;
        public string Export_mode;
        public int Record_length;
        public string Export_mts;
        public int Lob_locator_size;
        public int Longcolumn_piece_size;
        public int ExportServer_NCHAR_SETID;
        public int ExportClient_NCHAR_SETID;
        public int ExportServer_CHAR_SETID;
        public int FileNo;
        public long FileSizeParameter;
        public int FileNameLength;
        public string FileTimeStamp;
        public string ExpFileName;
        public string Exptimezone;
        public string NLS_LENGTH_SEMANTICS;
        public string Plsql_compile_flag;
        public ExpHeader(byte[] databuffer)
        {
            // A buffer shorter than 128 bytes makes the constructor return at once, with every
            // field left at 0 or null.
            if (databuffer.Length < 128) { Console.WriteLine("exp file header buffer is smaller than 128 ; program exit !"); return; }
            Firstbyte = databuffer[0];
            // Two-byte ids in this first section are big-endian: bytes 0x01 0x2C give 1*256 + 44 =
            // 300.
            Environment_character_set = databuffer[1] * 256 + databuffer[2];
            rpos = 3;
            Export_version = StringUntilNext0A(databuffer);
            Export_user_name = StringUntilNext0A(databuffer);
            Export_mode = StringUntilNext0A(databuffer);
            // int.Parse throws if the line is missing (null) or is not a decimal number, so a
            // malformed header stops construction here.
            Record_length = int.Parse(StringUntilNext0A(databuffer));
            Export_mts = StringUntilNext0A(databuffer);
            Lob_locator_size = int.Parse(StringUntilNext0A(databuffer));
            Longcolumn_piece_size = int.Parse(StringUntilNext0A(databuffer));
            ExportServer_NCHAR_SETID = databuffer[rpos] * 256 + databuffer[rpos + 1]; rpos += 2;
            ExportClient_NCHAR_SETID = databuffer[rpos] * 256 + databuffer[rpos + 1]; rpos += 2;
            ExportServer_CHAR_SETID = databuffer[rpos] * 256 + databuffer[rpos + 1]; rpos += 2;
            FileNo = databuffer[rpos] * 256 + databuffer[rpos + 1]; rpos += 2;
            // BitConverter.ToUInt64 uses the machine's byte order, unlike the big-endian two-byte
            // fields around it.
            FileSizeParameter = (long)BitConverter.ToUInt64(databuffer, rpos); rpos += 8;
            FileNameLength = databuffer[rpos] * 256 + databuffer[rpos + 1]; rpos += 2;
            // The timestamp is every byte from the cursor up to offset 128. The file name starts
            // at 128, with its length taken from the field read just before.
            FileTimeStamp = Encoding.UTF8.GetString(databuffer, rpos, 128 - rpos); rpos = 128;
            ExpFileName = Encoding.UTF8.GetString(databuffer, rpos, FileNameLength);
            rpos = 2048;
            // From 2048 on, length prefixes are little-endian: bytes 0x05 0x00 give 5, and the
            // cursor skips those 2 bytes plus the 5-byte value without keeping it.
            int lentblname = databuffer[rpos + 1] * 256 + databuffer[rpos];rpos += 2 + lentblname;
            int lentabuser = databuffer[rpos + 1] * 256 + databuffer[rpos];rpos += 2 + lentabuser;
            int lentimezone = databuffer[rpos + 1] * 256 + databuffer[rpos];rpos += 2;
            Exptimezone = System.Text.Encoding.ASCII.GetString(databuffer, rpos, lentimezone); rpos += lentimezone;
            rpos += 2;
            int lennlssemantics = databuffer[rpos + 1] * 256 + databuffer[rpos]; rpos += 2;
            NLS_LENGTH_SEMANTICS = System.Text.Encoding.ASCII.GetString(databuffer, rpos, lennlssemantics); rpos += lennlssemantics;
            // A length-prefixed field is skipped, along with 3 further bytes, before the flag's
            // length prefix.
            int lenskipped = databuffer[rpos + 1] * 256 + databuffer[rpos]; rpos = rpos + 2 + lenskipped + 3;
            int lenplsqlflag = databuffer[rpos + 1] * 256 + databuffer[rpos]; rpos += 2;
            Plsql_compile_flag = System.Text.Encoding.ASCII.GetString(databuffer, rpos, lenplsqlflag); rpos += lenplsqlflag;

            //print the create table , create index sql
            while (rpos < databuffer.Length - 1)
            {
                string dbuf = StringUntilNext0A(databuffer);
                // Null means no 0x0A remains after the cursor, which ends the scan.
                if (dbuf == null) { break; }
                if ((dbuf.Contains("TABLE") || dbuf.Contains("INDEX")) && !dbuf.Equals("ENDTABLE"))
                {
                    Console.WriteLine(dbuf + ";");
                }
            }

        }

        /// <summary>
        /// Returns the ASCII text from rpos up to, but not including, the next 0x0A, and moves rpos
        /// just past that newline. For example, rpos 3 with 'a' 'b' 0x0A at offsets 3 to 5 gives a
        /// length of 2, rpos becomes 6, and the result is "ab". When no newline is found, rpos
        /// still moves on by 1 and the result is null.
        /// </summary>
        public static string StringUntilNext0A(byte[] databuffer)
        {
            int len = FindNext0A(databuffer);
            rpos += len + 1;
            if (len == 0) return null;
            return System.Text.Encoding.ASCII.GetString(databuffer, rpos-len-1, len);
        }

        public static int FindNext0A(byte[] databuffer)
        {
            // The scan starts one byte after rpos, so the result is at least 1 when a newline is
            // found and 0 only when none is.
            int r = rpos;
            while (r < databuffer.Length-1)
            {
                r++;
                if (databuffer[r] == 0x0A) return r-rpos;
            }
            return 0;
        }
        public void PrintMe()
        {
            StringBuilder sb = new StringBuilder(this.ToString());
            sb.AppendLine();
            sb.AppendLine("Firstbyte is " + Firstbyte);
            sb.AppendLine("Environment_character_set is " + Environment_character_set);
            sb.AppendLine("Export_version is " + Export_version);
            sb.AppendLine("Export_user_name is " + Export_user_name);
            sb.AppendLine("Export_mode is " + Export_mode);
            sb.AppendLine("Record_length is " + Record_length);
            sb.AppendLine("Export_mts is " + Export_mts);
            sb.AppendLine("Lob_locator_size is " + Lob_locator_size);
            sb.AppendLine("Longcolumn_piece_size is " + Longcolumn_piece_size);
            sb.AppendLine("ExportServer_NCHAR_SETID is " + ExportServer_NCHAR_SETID);
            sb.AppendLine("ExportClient_NCHAR_SETID is " + ExportClient_NCHAR_SETID);
            sb.AppendLine("ExportServer_CHAR_SETID is " + ExportServer_CHAR_SETID);
            sb.AppendLine("FileNo is " + FileNo);
            sb.AppendLine("FileSizeParameter is " + FileSizeParameter);
            sb.AppendLine("FileNameLength is " + FileNameLength);
            sb.AppendLine("FileTimeStamp is " + FileTimeStamp);
            sb.AppendLine("ExpFileName is " + ExpFileName);
            sb.AppendLine("Exptimezone is " + Exptimezone);
            sb.AppendLine("NLS_LENGTH_SEMANTICS is " + NLS_LENGTH_SEMANTICS);
            sb.AppendLine("Plsql_compile_flag is " + Plsql_compile_flag);
            Console.Write(sb.ToString());
            logger.Info(sb.ToString());
        }
    }
}
