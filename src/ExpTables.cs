/*
 * Finds the CREATE TABLE and INSERT text lines in an export dump, matches them by table name, and
 * reads the binary column list after each INSERT to find where that table's rows start and end.
 * The constructor does all of this and fills TMS; PrintData, UnloadData and PrintMe later read TMS
 * and the stream kept in myfs. The static readers move one shared FileStream position, so the
 * constructor calls them in a fixed order: ColumnDesc, then Skip2columndesc for LOB tables, and
 * only then reads fs.Position.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OraDumpReader.Engine
{
    public class ExpTables
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Kept so PrintData and UnloadData can read rows after construction.
        /// </summary>
        public FileStream myfs;
        public List<ExpTableMetadata> TMS = new List<ExpTableMetadata>();
        /// <summary>
        /// TTM keeps every CREATE TABLE and INSERT line in file order; TMS gets one entry per
        /// CREATE TABLE whose processing did not throw.
        /// </summary>
        public List<TmpMetadata> TTM = new List<TmpMetadata>();

        public ExpTables()
        { }
        public ExpTables(FileStream fs)
        {
            myfs = fs;
            // Each offset is the byte after a 0x0A, so two neighbouring offsets bound one line;
            // text before the first newline and after the last one is never read.
            List<long> l1 = BFindAll0A(fs);

            for (int i = 0; i < l1.Count - 1; i++)
            {
                // The size leaves out the closing 0x0A; a CR before it stays in the string.
                byte[] bindata = new byte[l1[i + 1] - l1[i] - 1];
                fs.Seek(l1[i], SeekOrigin.Begin);
                fs.Read(bindata, 0, bindata.Length);
                string ss = Encoding.ASCII.GetString(bindata);

                if (ss.StartsWith("CREATE") || ss.StartsWith("ALTER") || ss.StartsWith("TABLE") || ss.StartsWith("INSERT"))
                    Console.WriteLine(l1[i].ToString() + ": " + ss);

                TmpMetadata t1 = new TmpMetadata();

                if (ss.StartsWith("CREATE TABLE"))
                {
                    t1.StatementType = "CREATE TABLE";
                    t1.pos = l1[i];
                    // The name is the third space-separated word before the first '(', with its
                    // quotes kept: both CREATE TABLE "EMP" (... and INSERT INTO "EMP" ("A") ...
                    // give "EMP", so the two compare equal.
                    t1.TableName = ss.Split('(')[0].Split(' ')[2];
                    t1.Statement = ss;
                    TTM.Add(t1);
                }
                if (ss.StartsWith("INSERT"))
                {
                    t1.StatementType = "INSERT";
                    t1.pos = l1[i];
                    t1.TableName = ss.Split('(')[0].Split(' ')[2];
                    t1.Statement = ss;
                    TTM.Add(t1);
                }




            }




            foreach (var x in TTM)
            {
                ExpTableMetadata em1 = new ExpTableMetadata();

                if (x.StatementType == "CREATE TABLE")
                {

                    em1.CreateTableSQL = x.Statement;
                    em1.TableName = x.TableName;
                    em1.createpos = x.pos;



                    try

                    {

                        // Pairs with the first INSERT of that name after the CREATE, so tables of
                        // the same name in different schemas each keep their own.
                        foreach (var y in TTM)
                        {
                            if (y.StatementType == "INSERT" && y.TableName == em1.TableName && y.pos > em1.createpos)
                            {
                                em1.InsertTableSQL = y.Statement;
                                em1.insertpos = y.pos;


                                // The ASCII text has one byte per character, so this is the byte
                                // after the INSERT line's newline, where the bind block starts.
                                long bpos = em1.insertpos + em1.InsertTableSQL.Length + 1;
                                em1.bindpos = bpos;

                                List<ExpTableMetadata.Column> l2;
                                em1.ColList = new List<ExpTableMetadata.Column>();
                                em1.LobColList = new List<ExpTableMetadata.Column>();

                                // ColumnDesc leaves the stream just past the last column entry,
                                // and the datapos lines below read fs.Position from there.
                                l2 = ColumnDesc(fs, bpos, em1.InsertTableSQL);


                                for (int i = 0; i < l2.Count; i++)
                                {
                                    // SqlType.coltypemap names 112 CLOB and 113 BLOB.
                                    if (l2[i].datatype == 112 || l2[i].datatype == 113)
                                    {
                                        em1.haslob = true;
                                        em1.ColList.Add(l2[i]);
                                        em1.LobColList.Add(l2[i]);
                                    }
                                    else
                                    {
                                        em1.ColList.Add(l2[i]);
                                    }
                                }





                                // LOB tables have a second column list, which Skip2columndesc
                                // reads past, followed by a 2-byte gap; other tables have a 4-byte
                                // gap.
                                if (em1.haslob == true)
                                {
                                    Skip2columndesc(fs);
                                    em1.datapos = fs.Position + 2;
                                }
                                else


                                    em1.datapos = fs.Position + 4;


                                em1.dataend = FindNextFFFF0A(fs, em1.datapos);
                                break;




                            }


                        }




                        TMS.Add(em1);

                    }
                    catch (Exception ex)
                    {
                        // Any exception, such as an INSERT naming fewer columns than the bind
                        // block counts, drops only this table, because TMS.Add is inside the try.
                        Console.WriteLine("error in process statment " + x.Statement + ex.Message + ex.StackTrace);

                    }




                }

            }




        }



        public void PrintData()
        {
            foreach (var x in TMS)
            {
                Console.WriteLine(x.TableName + " TABLE DATA: ");

                ExpTableData.ProcessNormalRow(x, myfs);
            }
        }

        public System.Data.DataTable UnloadData(string tableName, int rowlimit)
        {
            foreach (var x in TMS)
            {
                // The comparison is exact against the name as extracted, quotes included; the
                // first match wins and null means none matched.
                if (x.TableName == tableName)
                {
                    return ExpTableData.ScanNormalRow(x, myfs, rowlimit);
                }
            }
            return null;
        }

        public void PrintMe()
        {
            foreach (var x in TMS)
            {
                StringBuilder s1 = new StringBuilder();


                s1.AppendLine(x.CreateTableSQL + ";");
                s1.AppendLine(x.InsertTableSQL + ";");
                s1.Append("TableName is " + x.TableName);
                s1.Append("  createpos is " + x.createpos.ToString());
                s1.Append("  insertpos is " + x.insertpos.ToString());
                s1.Append("  has lob is " + x.haslob.ToString());
                s1.Append("  datapos is " + x.datapos.ToString());
                s1.Append("  dataend is " + x.dataend.ToString() + "\n");

                if (x.ColList != null)
                {
                    s1.AppendLine(x.bindpos.ToString() + ": BIND information for " + x.ColList.Count.ToString() + " columns");

                    for (int i = 0; i < x.ColList.Count; i++)
                    {
                        // For type 112 the character set is shown in place of the length, which
                        // ColumnDesc also copied into clob_prop.
                        switch (x.ColList[i].datatype)
                        {
                            case 1:
                                s1.AppendLine(x.ColList[i].name + " col[" + i.ToString() + "] type " + x.ColList[i].datatype.ToString() + " max length " +
                                 x.ColList[i].length.ToString() + " cset " + x.ColList[i].character_set_id.ToString());
                                break;
                            case 112:
                                s1.AppendLine(x.ColList[i].name + " col[" + i.ToString() + "] type " + x.ColList[i].datatype.ToString() +
                                     " cset " + x.ColList[i].character_set_id.ToString());
                                break;
                            default:
                                s1.AppendLine(x.ColList[i].name + " col[" + i.ToString() + "] type " + x.ColList[i].datatype.ToString() + " max length " +
                               x.ColList[i].length.ToString());
                                break;
                        }
                    }
                }




                Console.Write(s1.ToString());
                logger.Info(s1.ToString());
            }

        }

        /// <summary>
        /// Returns the position just after the first FF FF 0A at or after offset, or -1. After a
        /// mismatch the search goes on from the byte after the one it began at.
        /// </summary>
        public static long FindNextFFFF0A(FileStream fs, long offset)


        {

            long fslength = fs.Length;
            fs.Seek(offset, SeekOrigin.Begin); // forward +x to current

            while (fs.Position < fslength - 3)
            {
                long start = fs.Position;
                if (fs.ReadByte() == 255 && fs.ReadByte() == 255 && fs.ReadByte() == 10)
                {
                    return fs.Position;
                }
                // The && stops at the first byte that differs, so one to three bytes were read;
                // restarting at start + 1 finds a marker that began inside them, e.g. FF FF FF 0A
                // fails at offset 0 and then matches from offset 1.
                fs.Seek(start + 1, SeekOrigin.Begin);


            }
            return -1;

        }

        /// <summary>
        /// Returns the position after the first FF FF pair read, or -1; unlike FindNextFFFF0A it
        /// does not seek back after a miss.
        /// </summary>
        public static long FindNextFFFF(FileStream fs, long offset)


        {

            long fslength = fs.Length;
            fs.Seek(offset, SeekOrigin.Begin); // forward +x to current

            while (fs.Position < fslength - 2)
            {
                if (fs.ReadByte() == 255 && fs.ReadByte() == 255)
                {
                    return fs.Position;
                }


            }

            return -1;

        }


        /// <summary>
        /// Reads a 2-byte count in the machine's byte order, then for each entry skips 2 bytes and
        /// reads a 1-byte name length and that many name bytes, leaving the stream after the last
        /// entry.
        /// </summary>
        public static void Skip2columndesc(FileStream fs)
        {

            byte[] sizeData2 = new byte[2];
            fs.Read(sizeData2, 0, sizeData2.Length);
            int colcount = BitConverter.ToUInt16(sizeData2, 0);

            Console.WriteLine("the second column desc has " + colcount.ToString() + " field");


            for (int i = 0; i < colcount; i++)
            {
                fs.Seek(2, SeekOrigin.Current);

                int len1 = fs.ReadByte();

                // ReadByte returns -1 at end of file, and a zero length means there is no name;
                // neither case reads name bytes.
                if (len1 > 0)
                {
                    byte[] datax = new byte[len1];

                    fs.Read(datax, 0, datax.Length);

                    Console.WriteLine("LOB OR COMPLEX COLUMN NAME: " + Encoding.ASCII.GetString(datax));


                }

            }

        }

        /// <summary>
        /// Each entry is a 2-byte type and a 2-byte length; types 1, 96 and 112 add a 2-byte
        /// character set id and a 2-byte form. The type therefore decides where the next entry
        /// starts.
        /// </summary>
        public static List<ExpTableMetadata.Column> ColumnDesc(FileStream fs, long offset, string insertsql)
        {

            List<ExpTableMetadata.Column> l1 = new List<ExpTableMetadata.Column>();
            fs.Seek(offset, SeekOrigin.Begin);

            byte[] sizeData = new byte[2];
            fs.Read(sizeData, 0, sizeData.Length);
            int colcount = BitConverter.ToUInt16(sizeData, 0);
            for (int i = 0; i < colcount; i++)
            {
                ExpTableMetadata.Column c1 = new ExpTableMetadata.Column();

                fs.Read(sizeData, 0, sizeData.Length);
                c1.datatype = BitConverter.ToUInt16(sizeData, 0);

                fs.Read(sizeData, 0, sizeData.Length);
                c1.length = BitConverter.ToUInt16(sizeData, 0);

                //column name
                c1.name = insertsql.Split(')')[0].Split('(')[1].Split(',')[i].Trim().Trim('"');




                if (c1.datatype == 1 || c1.datatype == 96)


                {
                    fs.Read(sizeData, 0, sizeData.Length);
                    c1.character_set_id = BitConverter.ToUInt16(sizeData, 0);

                    fs.Read(sizeData, 0, sizeData.Length);
                    c1.character_set_form = BitConverter.ToUInt16(sizeData, 0);

                }

                if (c1.datatype == 112)
                {
                    c1.clob_prop = c1.length;


                    fs.Read(sizeData, 0, sizeData.Length);
                    c1.character_set_id = BitConverter.ToUInt16(sizeData, 0);

                    fs.Read(sizeData, 0, sizeData.Length);
                    c1.character_set_form = BitConverter.ToUInt16(sizeData, 0);

                }


                l1.Add(c1);

            }

            return l1;

        }



        /// <summary>
        /// Returns the offset after every 0x0A byte in ascending order, as FindAll0A does byte by
        /// byte, reading through one buffer of 1048576000 bytes that is allocated whatever the file
        /// size.
        /// </summary>
        public static List<long> BFindAll0A(FileStream fs)
        {
            List<long> r1 = new List<long>();

            fs.Seek(0, SeekOrigin.Begin);

            byte[] bytes1 = new byte[1048576000];

            // Whole buffers are read only while more than one buffer remains; the final read takes
            // the rest, which therefore fits in an int.
            while (fs.Position < fs.Length - bytes1.Length)
            {
                long pos1 = fs.Position;
                fs.Read(bytes1, 0, bytes1.Length);
                for (int i = 0; i < bytes1.Length; i++)
                {
                    if (bytes1[i] == 10)
                    {
                        r1.Add(pos1 + i + 1);
                    }
                }




            }

            long pos2 = fs.Position;
            int lastRead = fs.Read(bytes1, 0, (int)(fs.Length - pos2));

            for (int i = 0; i < lastRead; i++)
            {
                if (bytes1[i] == 10)
                {
                    r1.Add(pos2 + i + 1);
                }
            }




            return r1;
        }
        // 0d 0a is windows cr lf

        public static List<long> FindAll0A(FileStream fs)
        {
            List<long> l1 = new List<long>();
            fs.Seek(0, SeekOrigin.Begin);

            int bi;
            while (fs.Position < fs.Length)
            {
                bi = fs.ReadByte();

                if (bi == 10)
                {
                    l1.Add(fs.Position);
                }
            }



            return l1;
        }

    }





}
