/*
 * Holds what ExpTables learns about one exported table: the CREATE and INSERT text, byte offsets
 * in the dump file, and the columns read after the INSERT line; toString and PrintMe only render
 * these.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace OraDumpReader.Engine
{
    public class ExpTableMetadata
    {
        public string CreateTableSQL;
        public string InsertTableSQL;

        public string TableName;

        /// <summary>
        /// Offsets of the first byte of the INSERT and CREATE TABLE lines.
        /// </summary>
        public long insertpos;
        public long createpos;

        public long datapos;
        /// <summary>
        /// bindpos is the byte after the INSERT line's newline; dataend is the position after the
        /// FF FF 0A found from datapos, or -1.
        /// </summary>
        public long bindpos;
        public long dataend;

        /// <summary>
        /// Every bind column in file order, LOBs included; LobColList repeats only types 112 and
        /// 113.
        /// </summary>
        public List<Column> ColList;


        // expTables has lob

        public bool haslob;

        public List<Column> LobColList;


        public struct Column
        {
            public string name;
            public int datatype;
            public int length;
            public int character_set_id;
            public int character_set_form;
            public int clob_prop;
            public int blob_prop;

        }

        /// <summary>
        /// Not an override of object.ToString; only type 1 columns show their character set.
        /// </summary>
        public String toString()
        {
            StringBuilder s1 = new StringBuilder();


            s1.AppendLine(CreateTableSQL + ";");
            s1.AppendLine(InsertTableSQL + ";");
            s1.Append("TableName is " + TableName);
            s1.Append("  createpos is " + createpos.ToString());
            s1.Append("  insertpos is " + insertpos.ToString());
            s1.Append("  datapos is " + datapos.ToString());
            s1.Append("  dataend is " + dataend.ToString() + "\n");

            // ColList stays null for a CREATE with no matching INSERT, so it is checked here.
            if (ColList != null)
            {
                s1.AppendLine(bindpos.ToString() + ": BIND information for " + ColList.Count.ToString() + " columns");

                for (int i = 0; i < ColList.Count; i++)
                {

                    if (ColList[i].datatype == 1)
                        s1.AppendLine("col[" + i.ToString() + "] type " + ColList[i].datatype.ToString() + " max length " +
                          ColList[i].length.ToString() + " cset " + ColList[i].character_set_id.ToString());

                    else
                        s1.AppendLine("col[" + i.ToString() + "] type " + ColList[i].datatype.ToString() + " max length " +
                          ColList[i].length.ToString());
                }
            }




            return s1.ToString();

        }
        public void PrintMe()
        {
            Console.WriteLine(toString());
        }


    }
}
