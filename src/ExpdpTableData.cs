/*
 * Reads table rows from a dump stream into a DataTable that has one string column for each entry
 * of a column list. ParseData seeks to the data start and reads a four-byte header for each row.
 * DetectRowHeaderType then picks one of three body parsers: one for a body whose length the header
 * gives, one for a no-length body parsed from an 8 KB window that is then rewound to the row's
 * end, and one for a long row that ends at the next long marker. All three share one column prefix
 * rule: 0xff is NULL, 0xfe starts a two-byte big-endian length, and any other byte is the length
 * itself. ParseColumnData turns each column's bytes into a string by DATATYPE. The stream position
 * is the shared state, and the loop expects each branch to leave it at the next row header.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using static OraDumpReader.Engine.ExpdpTableData;
using static OraDumpReader.Engine.SqlType;

namespace OraDumpReader.Engine
{
    public class ExpdpTableData
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly MyBitConverter.EndianBitConverter ebcd = MyBitConverter.EndianBitConverter.BigEndian;

        public long DataOffSet;
        public string prefix4byte;

        /// <summary>
        /// The three body layouts DetectRowHeaderType tells apart; each one selects a different
        /// parser and a different way for ParseData to find where the row ends.
        /// </summary>
        public enum RowType
        {
            REGULARNOLENGTH = 0,
            REGULARWITHLENGTH,
            LONG,
        }
        /// <summary>
        /// Result of ParseRegularRowBody1: the row, or null when the body did not hold every
        /// column, and pos, the count of body bytes consumed, which ParseData uses to rewind its
        /// read window.
        /// </summary>
        public struct Rowwithpos
        {
            public DataRow row;
            public long pos;
        }

        /// <summary>
        /// Gives uppercase hex with no separators, so bytes C1 02 become "C102"; NUMBER and DATE
        /// values reach SqlType in this form.
        /// </summary>
        public static string Hex2String(byte[] value)
        {
            return BitConverter.ToString(value).Replace("-", "");
        }


        public void ParseColumn() 
        {
        }

        /// <summary>
        /// The comparison is ordinal, so culture plays no part; Substring throws
        /// ArgumentOutOfRangeException when idx plus length passes the end of a.
        /// </summary>
        public static bool CSSIC(string a, int idx, int length, string b) //case insensitive string compare
        {
            if (a.Substring(idx, length).Equals(b, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only the first byte is checked, plus the second when the first is 8: 0x3c or 0x1c means
        /// a length follows, 0x0c means none, and 8 followed by 1, 2 or 4 is a long row. Any other
        /// header, including 8 with another second byte, falls through to REGULARWITHLENGTH.
        /// </summary>
        public static RowType DetectRowHeaderType(byte[] rowheader)
        {
            //8 Long Rows 01, 02, 04
            if (rowheader[0] == 0x3c || rowheader[0] == 0x1c)
            {
                return RowType.REGULARWITHLENGTH;
            }else if (rowheader[0] == 12)
            {
                return RowType.REGULARNOLENGTH;
            }else if(rowheader[0] == 8)
            {
                if(rowheader[1] == 1 || rowheader[1] == 2 || rowheader[1] == 4)
                {
                    return RowType.LONG;
                }
            }
            return RowType.REGULARWITHLENGTH;
        }

        /// <summary>
        /// Scans forward two bytes at a time for the next long-row marker and returns its offset,
        /// or 0 when none lies before datauntil. The scan moves in steps of two, so a marker
        /// starting at an odd offset is not seen. A return of 0 cannot be told apart from a marker
        /// at file offset 0.
        /// </summary>
        public static long Findnextrowheader(FileStream fs, long datauntil)
        {
            while(fs.Position < datauntil)
            {
                byte[] rowheader = new byte[2];
                // A short read at the end of the stream ends the scan as if no marker had been
                // found.
                if (fs.Read(rowheader, 0, rowheader.Length) < rowheader.Length) { break; }
                if (rowheader[0] == 8)
                {
                    if (rowheader[1] == 2 || rowheader[1] == 1 || rowheader[1] == 4)
                    {
                        // The stream is left just past the marker; ParseData seeks back
                        // afterwards.
                        return fs.Position - 2;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Parses a long row that carries no column count: columns are taken in collist order until
        /// the body or the list runs out, and columns never reached stay unset in the returned row.
        /// </summary>
        public static DataRow ParseLongRowBody(byte[] longrowbody, List<ColListItem> collist, DataTable dt)
        {
            int pos = 0;
            int collistpos = 0;
            int collength = 0;
            DataRow row = dt.NewRow();

            while (pos < longrowbody.Length && collistpos < collist.Count)
            {
                ColListItem col = collist[collistpos];
                Console.WriteLine("开始循环 " + pos + " " + longrowbody[pos]);
                // A NULL column leaves its field unset and uses up one byte.
                if (longrowbody[pos] == 0xff)
                {
                    Console.WriteLine(col.NAME + " : NULL");
                    pos++;
                    collistpos++;
                    continue;
                }

                if (longrowbody[pos] == 0xfe)
                {
                    if (pos + 2 >= longrowbody.Length) { break; }
                    // The two bytes form a big-endian length, so fe 01 2c gives 1*256 + 44 = 300.
                    collength = (longrowbody[pos+1]) * 16*16 + longrowbody[pos+2];
                    pos += 3;
                }
                else { collength = (longrowbody[pos]); pos ++; }

                // A length prefix at the very end of the body ends the row.
                if (pos >= longrowbody.Length) { break; }

                Console.WriteLine("pos " + longrowbody[pos-1] + " " + longrowbody[pos]);

                // A one-byte length of zero is taken as a no-length prefix. One further byte is
                // skipped and the column index does not advance.
                if (collength == 0) { pos ++; continue; }//NOLENGTH prefix
                // A one-byte length of 4 followed by 0x01 is also taken as a marker: the 0x01 is
                // skipped, the length is dropped and the column index does not advance.
                if(longrowbody[pos-1] == 0x04 && longrowbody[pos] == 0x01) { pos ++; continue; }

                byte[] newcol = new byte[collength];
                try
                {
                    Array.Copy(longrowbody, pos, newcol, 0, collength);
                }
                catch (Exception e)
                {
                    Console.WriteLine("{0} Exception caught.", e);
                    break;
                }
                row[col.NAME] = ParseColumnData(newcol, col);
                pos += collength;
                collistpos++;
            }
            return row;
        }

        /// <summary>
        /// Parses a row whose total length came from its header. Any per-column failure, such as a
        /// length running past the buffer, ends the row, so that column and the following ones are
        /// left empty.
        /// </summary>
        public static DataRow ParseRegularRowBody(byte[] rowbody, int ColCount, List<ColListItem> collist, DataTable dt)
        {

            DataRow ResultRow = dt.NewRow();
            int pos = 0;
            int collength = 0;
            // ColCount comes from the row header and is not checked against collist; an index past
            // the end of the list throws and is caught like any other failure.
            for (int i = 0; i < ColCount; i++)
            {
                try
                {
                    ColListItem col = collist[i];

                    if (rowbody[pos] == 0xff)
                    {
                        Console.WriteLine(col.NAME + " : NULL");
                        pos++; continue;
                    }

                    if (rowbody[pos] == 0xfe)
                    {
                        // Bytes pos+1 and pos+2 are read without a bounds check; a body that ends
                        // there throws, which ends the row.
                        collength = (rowbody[pos + 1]) * 16 * 16 + rowbody[pos + 2];
                        pos += 3;
                    }
                    else { collength = (rowbody[pos]); pos++; }

                    byte[] newcol = new byte[collength];
                    Array.Copy(rowbody, pos, newcol, 0, collength);
                    ResultRow[col.NAME] = ParseColumnData(newcol, col);
                    pos += collength;
                }
                catch (Exception)
                {
                    break;
                }
            }
            return ResultRow;
        }

        public static string ParseColumnData(byte[] data, ColListItem col)
        {
            // The character set is resolved for every type, so a non-numeric CHARSETID makes
            // int.Parse throw even for NUMBER or DATE columns.
            string CurrEncodingName = Characterset.GetEncodingName(int.Parse(col.CHARSETID));
            if (col.DATATYPE == "VARCHAR")
            {
                // VARCHAR, CHAR and LONG are decoded with the column's own character set.
                return Encoding.GetEncoding(CurrEncodingName).GetString(data);
            }
            else if (col.DATATYPE == "CHAR")
            {
                return Encoding.GetEncoding(CurrEncodingName).GetString(data);
            }
            else if (col.DATATYPE == "CLOB")
            {
                // CLOB bytes are read as UTF-16 big-endian, whatever the column's character set.
                return Encoding.BigEndianUnicode.GetString(data);
            }
            else if (col.DATATYPE == "NUMBER")
            {
                return SqlType.parserNumber(Hex2String(data));
            }
            else if (col.DATATYPE == "DATE")
            {
                return SqlType.parseDate(Hex2String(data));
            }
            else if (col.DATATYPE == "LONG")
            {
                return Encoding.GetEncoding(CurrEncodingName).GetString(data);
            }
            else
            {
                // Any other DATATYPE gives null.
                return null;
            }
        }

        /// <summary>
        /// Parses rows that have no length. It checks every read against the body and returns a
        /// null row instead of throwing, so a truncated window or a header column count larger than
        /// collist stops the parse. pos counts bytes consumed: one for a NULL marker, and prefix
        /// plus data for a length-prefixed column, so 02 c1 02 ff gives 4.
        /// </summary>
        public static Rowwithpos ParseRegularRowBody1(byte[] rowbody, int ColCount, List<ColListItem> collist, DataTable dt)
        {
            Rowwithpos result = new Rowwithpos();
            result.row = dt.NewRow();
            long pos = 0;
            int collength = 0;
            for (int i = 0; i < ColCount; i++)
            {
                if (i >= collist.Count || pos >= rowbody.Length)
                {
                    result.row = null;
                    break;
                }

                ColListItem col = collist[i];
                if (rowbody[pos] == 0xff)
                {
                    Console.WriteLine(col.NAME + " : NULL"); pos++; continue;
                }

                if (rowbody[pos] == 0xfe)
                {
                    if (pos + 2 >= rowbody.Length)
                    {
                        result.row = null;
                        break;
                    }
                    collength = (rowbody[pos + 1]) * 16 * 16 + rowbody[pos + 2];
                    pos += 3;
                }
                else { collength = (rowbody[pos]); pos++; }

                // Ensures the column's bytes lie inside the body before copying.
                if (collength > rowbody.Length - pos)
                {
                    result.row = null;
                    break;
                }

                byte[] newcol = new byte[collength];
                Array.Copy(rowbody, pos, newcol, 0, collength);
                result.row[col.NAME] = ParseColumnData(newcol, col);
                pos += collength;
            }
            result.pos = pos;
            return result;
        }
        
        /// <summary>
        /// Reads rows from datafrom up to datauntil, stopping after rowlimit rows. A rowlimit of 0
        /// or less reads every row. Returns null when collist is null.
        /// </summary>
        public static DataTable ParseData(FileStream fs, long datafrom, long datauntil, List<ColListItem> collist, int rowlimit)
        {
            DataTable dt = new DataTable();
            if (collist == null) { return null; }
            // Columns are added by name only, so each is a string column; a duplicate NAME in
            // collist makes Columns.Add throw DuplicateNameException.
            foreach (ColListItem col in collist)
            {
                dt.Columns.Add(col.NAME);
            }

            int rowcount = 0;
            DataRow Resultrow;
            Resultrow = dt.NewRow();
            Rowwithpos Resultrowwithpos;
            Resultrowwithpos = new Rowwithpos();

            fs.Seek(datafrom, SeekOrigin.Begin);
            byte[] rowheader = new byte[4];
            while (fs.Position < datauntil)
            {
                // The limit is checked before reading, so exactly rowlimit rows are added when
                // that many exist.
                if (rowlimit > 0 && rowcount == rowlimit) { break; }
                if (fs.Read(rowheader, 0, rowheader.Length) == 0) { break; }

                if (DetectRowHeaderType(rowheader) == RowType.REGULARWITHLENGTH)
                {
                    Console.WriteLine("rowheader :" + BitConverter.ToString(rowheader));
                    // Header bytes 1 and 2 hold a big-endian length that includes the four header
                    // bytes, and byte 3 holds the column count; header 3c 00 2a 03 gives a 38-byte
                    // body of 3 columns.
                    int rowlength = rowheader[1] * 16 * 16 + rowheader[2] - 4;
                    // A declared length under 4 cannot cover the header, so the parse ends.
                    if (rowlength < 0)
                    {
                        logger.Error("error in process row");
                        break;
                    }
                    byte[] rowbody = new byte[rowlength]; //length
                    fs.Read(rowbody, 0, rowbody.Length);
                    Resultrow = ParseRegularRowBody(rowbody, rowheader[3], collist, dt);
                }

                if (DetectRowHeaderType(rowheader) == RowType.REGULARNOLENGTH)
                {
                    Console.WriteLine("rowheader :" + BitConverter.ToString(rowheader));
                    // One 8 KB window bounds a no-length row; a longer row runs off the window,
                    // ParseRegularRowBody1 returns null and the parse ends.
                    byte[] rowbody = new byte[8 * 1024];

                    // Header bytes 2 and 3 already belong to the body, so the stream backs up over
                    // them; byte 1 is the column count.
                    fs.Seek(-2, SeekOrigin.Current);

                    // Near the file end fewer than 8 KB may be read. With 8192 bytes read and 37
                    // parsed, the later seek moves back 8155 bytes.
                    int windowread = fs.Read(rowbody, 0, rowbody.Length);
                    Resultrowwithpos = ParseRegularRowBody1(rowbody, rowheader[1], collist, dt);
                    Resultrow = Resultrowwithpos.row;
                    if (Resultrow == null)
                    {
                        logger.Error("error in process row");
                        break;
                    }
                    // Rewinds the unparsed part of what the window read, so the stream sits exactly
                    // after the parsed row.
                    fs.Seek(Resultrowwithpos.pos - windowread, SeekOrigin.Current);
                }

                if (DetectRowHeaderType(rowheader) == RowType.LONG)
                {
                    // The row starts at the two-byte long marker. Its end is the next marker, or
                    // datauntil when there is none.
                    long currentfilepos = fs.Position - 2;
                    // The scan starts just after the four-byte header and moves in two-byte steps
                    // from there.
                    long nextrowpos = Findnextrowheader(fs, datauntil);
                    // The marker search moved the stream, so it is rewound to the body start
                    // before reading.
                    fs.Seek(currentfilepos, SeekOrigin.Begin);

                    long rowbodylength;
                    if (nextrowpos == 0)
                    {
                        rowbodylength = datauntil - currentfilepos;
                    }
                    else
                    {
                        rowbodylength = nextrowpos - currentfilepos;
                    }
                    // The body is clamped to the file end when datauntil lies past it.
                    rowbodylength = Math.Min(rowbodylength, fs.Length - currentfilepos);
                    if (rowbodylength < 0)
                    {
                        logger.Error("error in process row");
                        break;
                    }
                    byte[] rowbody = new byte[rowbodylength];
                     
                    fs.Read(rowbody, 0, rowbody.Length);
                    Console.WriteLine("rowheader :" + BitConverter.ToString(rowheader).Substring(0, 5));
                    Console.WriteLine("a long row is " + BitConverter.ToString(rowbody));
                    Resultrow = ParseLongRowBody(rowbody, collist, dt);
                }
                // Every row that reaches this point is added and counts toward rowlimit.
                if (Resultrow != null)
                {
                    dt.Rows.Add(Resultrow);
                    rowcount++;
                    continue;
                }
                else
                {
                    logger.Error("error in process row");
                    continue;
                }

            }
            return dt;
        }
    }
}
