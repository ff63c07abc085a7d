/*
 * Finds every table record in a Data Pump dump by scanning the whole file for the FF FF 24 24
 * marker, builds an ExpdpTableMetadata for each hit, and later unloads one table's rows by name.
 * The constructor keeps the stream so that UnloadData can pass it, with the record's data range
 * and columns, to ExpdpTableData.ParseData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;


namespace OraDumpReader.Engine
{
    public class ExpdpTables
    {
        private static readonly MyBitConverter.EndianBitConverter ebcd = MyBitConverter.EndianBitConverter.BigEndian;

        public List<ExpdpTableMetadata> etms;
        private FileStream myfs;

        /**
        * Gets a List&lt;long&gt; of the starting positions of all magic number
        * occurences in the FileStream.
        * 
        * @param fs
        *            the FileStream to search
        * @return the List&lt;long&gt; of magic number positions in the file
        */
        public static List<long> GetPatternPositions3(FileStream fs)
        {
            List<long> map = new List<long>();
            // A 1 GB array is allocated once per call, whatever the file size.
            int MAX = 1 << 30; // 1GB

            byte[] block = new byte[MAX];
            fs.Seek(0, System.IO.SeekOrigin.Begin);
            int numBytes = 0;
            long count = 0;
            while ((numBytes = fs.Read(block, 0, block.Length))>3)
            {
                for (int k = 0; k < numBytes-3; k++)
                {
                    try
                    {
                        if (block[k] ==0xff && block[k+1] == 0xff && block[k+2] == 0x24 && block[k+3] == 0x24)
                        {
                            long pos = count + k;
                            map.Add(pos);
                            Console.WriteLine("Magic number found at offset " + pos);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("{0} Exception caught.", ex);
                    }
                }
                // Moving back three bytes overlaps the blocks, so a marker split across two reads
                // is still found exactly once. For example, after reading 1000 bytes, start
                // positions 0 to 996 are checked and the next read begins at 997.
                count = count + numBytes - 3;
                fs.Seek(count, System.IO.SeekOrigin.Begin);
            }
            return map;
        }

        public ExpdpTables(FileStream fs)
        {
            this.myfs = fs;
            this.etms = new List<ExpdpTableMetadata>();
            foreach (long pos in GetPatternPositions3(fs))
            {
                etms.Add(new ExpdpTableMetadata(fs, pos));
            }
            Console.WriteLine(etms);
        }


        public DataTable UnloadData(String TableName, int rowlimit)
        {
            // search for the table name

            foreach (ExpdpTableMetadata em in etms)
            {
                // The first record whose table name matches exactly is used; if none matches, the
                // method returns null.
                if (em.Tx.NAME == TableName)
                {
                    return ExpdpTableData.ParseData(myfs, em.Tabledatafrom, em.Tabledatauntil, em.Tx.ColList,rowlimit);
                }
            }
            return null;
        }
    }
}
