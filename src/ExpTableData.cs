/*
 * Decodes the row data of a classic export table section from a FileStream, starting at the
 * metadata's datapos and stopping three bytes before dataend. Both row readers walk the same
 * per-column format: a two-byte little-endian length, with 0xFF high-byte markers for NULL and for
 * four-byte lengths. After each row they consume either LOB pieces or two trailing bytes.
 * ProcessNormalRow writes rows as comma-separated console text, while ScanNormalRow fills a
 * DataTable; both move the stream position they are given.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace OraDumpReader.Engine
{
    public class ExpTableData
    {
        /// <summary>
        /// Gives the bytes as upper-case hex with no separators, so {0x0A, 0x1B} becomes "0A1B".
        /// This is the form that the SqlType number and date parsers take.
        /// </summary>
        public static string Hex2String(byte[] value)
        {
            return BitConverter.ToString(value).Replace("-", "");
        }

        /// <summary>
        /// Reads a two-byte little-endian piece count, then for each piece a two-byte little-endian
        /// length and that many bytes, printed as UTF-16 big-endian text. For example, bytes 0x02
        /// 0x00 mean two pieces follow.
        /// </summary>
        public static void ProcessLobPiece(ExpTableMetadata em, FileStream fs)
        {
            int tmpbyte;
            int ncolLobCount;
            byte[] colBuffer;
            tmpbyte = fs.ReadByte();
            ncolLobCount = fs.ReadByte() * 256 + tmpbyte;
            for (int i = 0; i < ncolLobCount; i++)
            {
                tmpbyte = fs.ReadByte();
                colBuffer = new byte[fs.ReadByte() * 256 + tmpbyte];
                fs.Read(colBuffer, 0, colBuffer.Length);
                Console.WriteLine("LOB DATA: " + System.Text.Encoding.BigEndianUnicode.GetString(colBuffer));
            }
        }

        public static void ProcessNormalRow(ExpTableMetadata em, FileStream fs)
        {
            fs.Seek(em.datapos, SeekOrigin.Begin);
            StringBuilder rowstr;
            // The final 3 bytes before dataend, FF FF 0A, are left unread; they end the data.
            while (fs.Position < em.dataend - 3)
            {
                rowstr = new StringBuilder();
                foreach (ExpTableMetadata.Column col in em.ColList)
                {

                    // Inside a row, reading stops once two or fewer bytes remain before dataend,
                    // and the partial row is still finished below.
                    if (fs.Position >= em.dataend - 2)
                        break;
                    int lowbyte = fs.ReadByte();
                    int highbyte = fs.ReadByte();
                    byte[] longlenbytes = new byte[4];
                    byte[] buffer;
                    long collen = 0;
                    String coltype = SqlType.ResolveColTypetoString(col.datatype);

                    // Length bytes come low byte first, so 0x05 0x00 means 5 bytes. A high byte of
                    // 0xFF is a marker: low 0xFA means a four-byte length follows, read in machine
                    // byte order, and low 0xFE means NULL with no data bytes. Any other low byte
                    // leaves the length at 0.
                    if (highbyte == 0xff)
                    {
                        if (lowbyte == 0xfa)
                        {
                            fs.Read(longlenbytes, 0, longlenbytes.Length);
                            collen = BitConverter.ToUInt32(longlenbytes, 0);
                        }

                        if (lowbyte == 0xfe)//NULL
                        {
                            collen = 0;
                            rowstr.Append("NULL,");
                            continue;
                        }
                    }
                    else
                    {
                        collen = highbyte * 256 + lowbyte;
                    }
                    // The length is clamped to what is left in the file, so a length past the end
                    // reads only the remaining bytes.
                    if (collen > fs.Length - fs.Position) { collen = Math.Max(0, fs.Length - fs.Position); }
                    buffer = new byte[collen];
                    fs.Read(buffer, 0, buffer.Length);
                    Console.WriteLine(coltype + collen + buffer + fs);



                    // Only these types add text. A column of any other type adds nothing to the
                    // row, not even a comma.
                    if (coltype == "VARCHAR" || coltype == "CHAR")
                    {
                        rowstr.Append(Characterset.GetValue(buffer, col.character_set_id));
                        rowstr.Append(",");
                    }
                    if (coltype == "NUMBER")
                    {
                        rowstr.Append(SqlType.parserNumber(Hex2String(buffer)));
                        rowstr.Append(",");
                    }
                    if (coltype == "DATE")
                    {
                        rowstr.Append(SqlType.parseDate(Hex2String(buffer)));
                        rowstr.Append(",");
                    }
                    if (coltype == "CLOB")
                    {
                        rowstr.Append("CLOB");
                        rowstr.Append(",");
                    }
                    if (coltype == "BLOB")
                    {
                        rowstr.Append("BLOB");
                        rowstr.Append(",");
                    }
                    if (coltype == "LONG")
                    {
                        rowstr.Append("LONG--");
                        rowstr.Append(Characterset.GetValue(buffer, col.character_set_id));
                        rowstr.Append(",");
                    }

                }

                // After the columns, a table with LOBs has its LOB pieces read inline; otherwise
                // two bytes are skipped before the next row.
                if (em.haslob) { ProcessLobPiece(em, fs); } else { fs.Seek(2, SeekOrigin.Current); }
                Console.WriteLine(rowstr.ToString());
            }
        }

        /// <summary>
        /// Uses the same column decoding as ProcessNormalRow, but puts the values into a DataTable
        /// with one text column per metadata column. Returns null when the metadata has no column
        /// list. A rowlimit of 0 or less reads every row, while a rowlimit of 10 stops after ten
        /// rows.
        /// </summary>
        public static DataTable ScanNormalRow(ExpTableMetadata em, FileStream fs, int rowlimit)
        {
            DataTable dt = new DataTable();

            if (em.ColList == null) return null;

            foreach (ExpTableMetadata.Column col in em.ColList)
            {
                dt.Columns.Add(col.name);
            }


            fs.Seek(em.datapos, SeekOrigin.Begin);
            int rown = 0;
            StringBuilder rowstr;

            while (fs.Position < em.dataend - 3)
            {
                if (rowlimit > 0)
                {
                    if (rown == rowlimit) { break; }
                }
                rowstr = new StringBuilder();
                DataRow dr = dt.NewRow();
                foreach (ExpTableMetadata.Column col in em.ColList)
                {
                    if (fs.Position >= em.dataend - 2)
                        break;
                    int lowbyte = fs.ReadByte();
                    int highbyte = fs.ReadByte();
                    byte[] longlenbytes = new byte[4];
                    byte[] buffer;
                    long collen = 0;
                    String coltype = SqlType.ResolveColTypetoString(col.datatype);

                    if (highbyte == 0xff)
                    {
                        if (lowbyte == 0xfa)
                        {
                            fs.Read(longlenbytes, 0, longlenbytes.Length);
                            collen = BitConverter.ToUInt32(longlenbytes, 0);
                        }

                        if (lowbyte == 0xfe)//NULL
                        {
                            collen = 0;
                            rowstr.Append("NULL,");
                            // A NULL column is left unset, so the new row keeps DBNull there.
                            continue;
                        }
                    }
                    else
                    {
                        collen = highbyte * 256 + lowbyte;
                    }
                    if (collen > fs.Length - fs.Position) { collen = Math.Max(0, fs.Length - fs.Position); }
                    buffer = new byte[collen];
                    fs.Read(buffer, 0, buffer.Length);

                    Console.WriteLine(coltype + collen + buffer + fs);

                    // CHAR, VARCHAR and LONG decode through this name; NCHAR and NVARCHAR ignore
                    // it and use UTF-16 big-endian.
                    string encodingname = Characterset.GetEncodingName(col.character_set_id);

                    if (coltype == "CHAR") { dr[col.name] = Encoding.GetEncoding(encodingname).GetString(buffer); }
                    if (coltype == "VARCHAR") { dr[col.name] = Encoding.GetEncoding(encodingname).GetString(buffer); }
                    if (coltype == "NVARCHAR") { dr[col.name] = Encoding.BigEndianUnicode.GetString(buffer); }
                    if (coltype == "NCHAR") { dr[col.name] = Encoding.BigEndianUnicode.GetString(buffer); }
                    if (coltype == "NUMBER") { dr[col.name] = SqlType.parserNumber(Hex2String(buffer)); }
                    if (coltype == "DATE") { dr[col.name] = SqlType.parseDate(Hex2String(buffer)); }
                    // LOB columns hold only placeholder text; their contents are read by
                    // ProcessLobPiece after the row.
                    if (coltype == "CLOB") { dr[col.name] = "CLOB pointer"; }
                    if (coltype == "BLOB") { dr[col.name] = "BLOB pointer"; }
                    if (coltype == "LONG") { dr[col.name] = Encoding.GetEncoding(encodingname).GetString(buffer); }
                }

                if (em.haslob) { ProcessLobPiece(em, fs); } else { fs.Seek(2, SeekOrigin.Current); }
                // A row cut short at dataend is still added, with its unread columns left DBNull.
                dt.Rows.Add(dr);
                rown++;
            }
            Console.WriteLine(dt);
            return dt;
        }
    }
}
