/*
 * Reads one table record of a Data Pump dump. Given the file offset of a magic number, it parses
 * the fixed big-endian record header that follows, works out the absolute byte range of the
 * table's data, and loads the table's XML metadata into an ExpdpTableXml. All of this happens in
 * the constructor through parseExpdpTableMetadata, which moves the stream position. The resulting
 * Tabledatafrom, Tabledatauntil and Tx are what later row unloading uses.
 */
using System;
using System.IO;
using System.Text;

namespace OraDumpReader.Engine
{
    public class ExpdpTableMetadata
    {

        private static readonly MyBitConverter.EndianBitConverter ebcd = MyBitConverter.EndianBitConverter.BigEndian;
        public long Offset { get; set; }

        // 4 bytes dump magic number FF FF 24 24
        public string Magicnumber { get; set; }
        // 1 byte version
        public byte Version { get; set; }
        //1 byte flag
        public byte Flags { get; set; }
        // 8 bytes  meta data length
        public long Metadatalength { get; set; }
        //8 bytes  relative meta data offset
        public long Relativemetadataoffset { get; set; }

        // 8 bytes  table data length
        public long Tabledatalength { get; set; }
        /// <summary>
        /// Set only when the metadata block passes the bounds checks and is read in full; otherwise
        /// it stays null.
        /// </summary>
        public ExpdpTableXml Tx { get; set; }
        // 8 bytes  relative table data offset
        public long Relativetabledataoffset { get; set; }
        // 8 bytes  granule length
        public long Granulelength { get; set; }
        // 8 bytes  relative granule offset
        public long Relativegranuleoffset { get; set; }

        public long Tabledatafrom { get; set; }
        public long Tabledatauntil { get; set; }
        /// <summary>
        /// The two big-endian bytes that open the metadata block, ahead of the XML text.
        /// </summary>
        public short Metadatacharacterset { get; set; }

        public string Tablexmlstr { get; set; }

        public string resultSQL { get; set; }

        public ExpdpTableMetadata(FileStream fs, long baseoffset)
        {
            parseExpdpTableMetadata(fs, baseoffset);
        }

        public void parseExpdpTableMetadata(FileStream fs, long baseoffset)
        {
            // Up to 4096 bytes are read from the record start, and if 64 or fewer bytes are read
            // every field stays at its default. The header holds the version at byte 4 and the
            // flags at byte 5, then six big-endian 8-byte values at 6, 14, 22, 30, 38 and 46.
            byte[] recordHeader = new byte[4096];
            fs.Seek(baseoffset, SeekOrigin.Begin);
            if (fs.Read(recordHeader, 0, recordHeader.Length) > 64)
            {
                this.Version = recordHeader[4];
                this.Flags = recordHeader[5];
                this.Metadatalength = (long)ebcd.ToUInt64(recordHeader, 6);
                this.Relativemetadataoffset = (long)ebcd.ToUInt64(recordHeader, 14);
                this.Tabledatalength = (long)ebcd.ToUInt64(recordHeader, 22);
                this.Relativetabledataoffset = (long)ebcd.ToUInt64(recordHeader, 30);
                this.Granulelength = (long)ebcd.ToUInt64(recordHeader, 38);
                this.Relativegranuleoffset = (long)ebcd.ToUInt64(recordHeader, 46);

                // For example, a record at 1000 with a relative table data offset of 200 and a
                // length of 500 gives data from 1200 until 1700.
                this.Tabledatafrom = baseoffset + this.Relativetabledataoffset;
                this.Tabledatauntil = this.Tabledatafrom + this.Tabledatalength;

                //read meta data

                if (this.Relativemetadataoffset >= 0 && this.Relativemetadataoffset <= fs.Length - baseoffset)
                {
                    // The relative offset was checked to lie within the file, so this absolute
                    // offset is at most the file length.
                    long metadataoffset = baseoffset + this.Relativemetadataoffset;
                    // The block needs at least two bytes for the character set value and must fit
                    // before the end of the file.
                    if (this.Metadatalength >= 2 && this.Metadatalength <= fs.Length - metadataoffset)
                    {
                        fs.Seek(metadataoffset, SeekOrigin.Begin);
                        byte[] bufferMetaData = new byte[this.Metadatalength];
                        if (fs.Read(bufferMetaData, 0, bufferMetaData.Length) == this.Metadatalength)
                        {
                            // The metadata is two big-endian bytes followed by UTF-8 XML that
                            // fills the rest of the block.
                            this.Metadatacharacterset = (short)ebcd.ToUInt16(bufferMetaData, 0);
                            this.Tablexmlstr = Encoding.UTF8.GetString(bufferMetaData, 2, bufferMetaData.Length - 2);
                            this.Tx = new ExpdpTableXml(this.Tablexmlstr);
                            Tx.PrintMe();
                        }
                    }
                }
            }
        }

        public void PrintMe()
        {
            StringBuilder sb = new StringBuilder(this.ToString());
            sb.AppendLine();
            sb.AppendLine("Version is " + this.Version);
            sb.AppendLine("flags is " + this.Flags);
            sb.AppendLine("meta data length is " + this.Metadatalength);
            sb.AppendLine("relative meta data offset is " + this.Relativemetadataoffset);
            sb.AppendLine("table data length is " + this.Tabledatalength);
            sb.AppendLine("relative table data offset is " + this.Relativetabledataoffset);
            sb.AppendLine("granule length is " + this.Granulelength);
            sb.AppendLine("relative granule offset is " + this.Relativegranuleoffset);
            sb.AppendLine("Table data from " + this.Tabledatafrom + " until " + this.Tabledatauntil);
            sb.AppendLine("Meta data character set is " + this.Metadatacharacterset);
            sb.AppendLine("xmldata is " + this.Tablexmlstr);
            Console.Write(sb.ToString());
        }
    }
}
