/*
 * Reads a table's metadata XML into table-level fields and a column list, then builds a CREATE
 * TABLE statement from them. The constructor takes each table field from the first element of that
 * tag name anywhere in the document. It builds one ColListItem for each COL_LIST_ITEM node and
 * appends columns whose TYPE_NUM is 112 or 113 after all the others, keeping the order within each
 * group. ResultSQL is built last from that ordered list, so the statement lists columns in ColList
 * order. A missing element makes construction throw.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace OraDumpReader.Engine
{
    public class ExpdpTableXml
    {
        public List<ColListItem> ColList;

        public string CHARSET { get; private set; }
        public string NCHARSET { get; private set; }
        public string OBJ_NUM { get; private set; }
        public string OWNER_NAME { get; private set; }
        public string NAME { get; private set; }
        public string PROPERTY { get; private set; }
        public XmlDocument Targetxml { get; private set; }
        public string Xmldata { get; private set; }

        public string ResultSQL { get; private set; }

        public ExpdpTableXml(string content)
        {
            ColList = new List<ColListItem>();
            List<ColListItem> tmpcollist = new List<ColListItem>();
            Xmldata = content;
            Targetxml = new XmlDocument();
            // LoadXml throws XmlException on malformed content, before any parsed field is set.
            Targetxml.LoadXml(Xmldata);
            // GetElementsByTagName searches the whole document; an absent tag gives a null first
            // item and a NullReferenceException here.
            CHARSET = Targetxml.GetElementsByTagName("CHARSET")[0].InnerText;
            NCHARSET = Targetxml.GetElementsByTagName("NCHARSET")[0].InnerText;
            OBJ_NUM = Targetxml.GetElementsByTagName("OBJ_NUM")[0].InnerText;
            OWNER_NAME = Targetxml.GetElementsByTagName("OWNER_NAME")[0].InnerText;
            // This takes the first NAME in document order, so a nested element named NAME that
            // appears earlier would be taken instead.
            NAME = Targetxml.GetElementsByTagName("NAME")[0].InnerText;
            PROPERTY = Targetxml.GetElementsByTagName("PROPERTY")[0].InnerText;


            // The doubled slashes match descendants at any depth, not only direct children.
            XmlNodeList nodeList = Targetxml.SelectNodes("//ROWSET/ROW//STRMTABLE_T//COL_LIST//COL_LIST_ITEM");
            // The path starts at the document root even though it is called on a node, so it
            // prints the first NAME in the whole document; an empty node list throws here.
            Console.WriteLine("Name " + nodeList[0].SelectSingleNode("//NAME").InnerText);
            foreach (XmlNode node in nodeList)
            {
                ColListItem item = new ColListItem();

                // These paths are relative, so only direct children of the item are read; a
                // missing child throws NullReferenceException.
                item.OBJ_NUM = node.SelectSingleNode("OBJ_NUM").InnerText;
                item.COL_NUM = node.SelectSingleNode("COL_NUM").InnerText;
                item.INTCOL_NUM = node.SelectSingleNode("INTCOL_NUM").InnerText;
                item.SEGCOL_NUM = node.SelectSingleNode("SEGCOL_NUM").InnerText;
                item.COL_SORTKEY = node.SelectSingleNode("COL_SORTKEY").InnerText;
                item.BASE_INTCOL_NUM = node.SelectSingleNode("BASE_INTCOL_NUM").InnerText;
                item.BASE_COL_TYPE = node.SelectSingleNode("BASE_COL_TYPE").InnerText;
                item.PROPERTY = node.SelectSingleNode("PROPERTY").InnerText;
                item.NAME = node.SelectSingleNode("NAME").InnerText;
                item.TYPE_NUM = node.SelectSingleNode("TYPE_NUM").InnerText;
                item.LENGTH = node.SelectSingleNode("LENGTH").InnerText;
                item.NOT_NULL = node.SelectSingleNode("NOT_NULL").InnerText;
                item.CHARSETID = node.SelectSingleNode("CHARSETID").InnerText;
                item.CHARSETFORM = node.SelectSingleNode("CHARSETFORM").InnerText;
                item.CHARLENGTH = node.SelectSingleNode("CHARLENGTH").InnerText;

                // int.Parse throws on a non-numeric TYPE_NUM.
                item.DATATYPE = SqlType.ResolveColTypetoString(int.Parse(item.TYPE_NUM));

                // As an example, TYPE_NUM values 2, 112, 1 leave ColList ordered 2, 1, 112.
                if ((item.TYPE_NUM == "112") || (item.TYPE_NUM == "113"))
                {
                    tmpcollist.Add(item);
                }else
                {
                    ColList.Add(item);
                }
            }
            ColList.AddRange(tmpcollist);
            ResultSQL = getCreateTableSQL(this);
        }



        /// <summary>
        /// The header fields come from this instance, while owner and table name come from Tx; the
        /// constructor passes this, so both match there. The output looks like "create table
        /// OWNER.T(ID NUMBER,N VARCHAR(20));", and only VARCHAR is given a length.
        /// </summary>
        public string getCreateTableSQL(ExpdpTableXml Tx)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            text.Append("--  ");
            text.Append("OBJ_NUM ");
            text.Append(OBJ_NUM);
            text.Append(" CHARSET ");
            text.Append(CHARSET);
            text.Append(" NCHARSET ");
            text.Append(NCHARSET);
            text.Append(" PROPERTY ");
            text.Append(PROPERTY);
            text.Append("\n");
            text.Append("create table ");
            text.Append(Tx.OWNER_NAME);
            text.Append(".");
            text.Append(Tx.NAME);
            text.Append("(");
            int counter = 0;
            foreach (ColListItem col in ColList)
            {
                //add column info
                text.Append(col.NAME);
                text.Append(" ");
                text.Append(col.DATATYPE);
                if (col.DATATYPE.Equals("VARCHAR")) { text.Append("("); text.Append(col.LENGTH); text.Append(")"); }

                // The last column closes the statement; with an empty ColList the loop never runs
                // and no closing ");" is written.
                if (++counter == ColList.Count) { text.Append(");"); continue; }
                else
                {
                    text.Append(",");
                }
            }
            return text.ToString();
        }


        /// <summary>
        /// The lower-case name means this does not override object.ToString, so it runs only when
        /// called by name.
        /// </summary>
        public string toString()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            text.AppendLine("CHARSET is " + CHARSET);
            text.AppendLine("NCHARSET is " + NCHARSET);
            text.AppendLine("OBJ_NUM is " + OBJ_NUM);
            text.AppendLine("OWNER_NAME is " + OWNER_NAME);
            text.AppendLine("NAME is " + NAME);
            text.AppendLine("PROPERTY is " + PROPERTY);
            text.AppendLine("ResultSQL is " + ResultSQL);
            return text.ToString();
        }

        public void PrintMe()
        {
            // base.ToString() and the ToString calls below give type names, not the XML text or
            // the column entries.
            System.Text.StringBuilder text = new System.Text.StringBuilder(base.ToString());
            text.AppendLine();
            text.AppendLine("Targetxml is " + Targetxml.ToString());
            text.AppendLine("CHARSET is " + CHARSET);
            text.AppendLine("NCHARSET is " + NCHARSET);
            text.AppendLine("OBJ_NUM is " + OBJ_NUM);
            text.AppendLine("OWNER_NAME is " + OWNER_NAME);
            text.AppendLine("NAME is " + NAME);
            text.AppendLine("PROPERTY is " + PROPERTY);
            text.AppendLine("ColList is " + ColList?.ToString());
            text.AppendLine("ResultSQL is " + ResultSQL);
            Console.Write(text.ToString());
        }

    }
}
