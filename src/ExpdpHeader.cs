using System;
using System.Text;

namespace OraDumpReader.Engine
{
    /// <summary>
    /// Header block of a data pump file. All multi-byte fields are big-endian at fixed offsets.
    /// </summary>
    public class ExpdpHeader
    {
        private static readonly MyBitConverter.EndianBitConverter ebcd = MyBitConverter.EndianBitConverter.BigEndian;

        /** Get the version of the data pump dump file */
        public ushort Version { get; private set; } = 0;
        /** Get the check sum of the data pump header block */
        public uint Checksum { get; private set; } = 0;
        /** Get the data pump id of the header block. The data pump id is the jobid when dumping the file. */
        public uint Pumpid { get; private set; } = 0;
        /** Get the master object number of the master table */
        public uint Masterobjno { get; private set; } = 0;

        /** Get the number of blocks the data pump header is occupying */
        public byte Headerblock { get; private set; } = 0;

        /** Get the file number of this file when the data pump file is split. First file number starts out as 1 */
        public uint FileNumber { get; private set; } = 0;

        /** Get the block size in bytes of this data dump file */
        public uint Blocksize { get; private set; } = 0;

        /// <summary>
        /// Character set id of the dump. It can be passed to Characterset to pick a decoder.
        /// </summary>
        public ushort Charsetid { get; private set; } = 0;

        /** Get the block number of the master table (the master table is where the first row is stored) */
        public uint Masterblockoffset { get; private set; } = 0;

        /** Length in bytes of the master table */
        public ulong Mastertablesize { get; private set; } = 0;

        /// <summary>
        /// The buffer must hold at least 66 bytes, because the last field is 8 bytes at offset 58.
        /// Bytes 15 to 30 and 41 to 53 are skipped.
        /// </summary>
        public ExpdpHeader(byte[] pageHeader)
        {
            this.Version = ebcd.ToUInt16(pageHeader, 0);
            this.Checksum = ebcd.ToUInt32(pageHeader, 2);
            this.Pumpid = ebcd.ToUInt32(pageHeader, 6);
            this.Masterobjno = ebcd.ToUInt32(pageHeader, 10);
            this.Headerblock = pageHeader[14];
            this.FileNumber = ebcd.ToUInt32(pageHeader, 31);
            this.Blocksize = ebcd.ToUInt32(pageHeader, 35);
            this.Charsetid = ebcd.ToUInt16(pageHeader, 39);
            // Block number, not a byte offset. For example, block 3 with a Blocksize of 4096
            // starts at byte 12288.
            this.Masterblockoffset = ebcd.ToUInt32(pageHeader, 54);
            this.Mastertablesize = ebcd.ToUInt64(pageHeader, 58);
        }



        public void PrintMe()
        {
            StringBuilder sb = new StringBuilder(this.ToString());
            sb.AppendLine();
            sb.AppendLine("Version is " + this.Version);
            sb.AppendLine("check sum is " + this.Checksum);
            sb.AppendLine("data pump id is " + this.Pumpid);
            sb.AppendLine("master_obj_no is " + this.Masterobjno);
            sb.AppendLine("header blocks is " + this.Headerblock);
            sb.AppendLine("data pump file number is " + this.FileNumber);
            sb.AppendLine("block size is " + this.Blocksize);
            sb.AppendLine("character set id is " + this.Charsetid);
            sb.AppendLine("master table block offset is " + this.Masterblockoffset);
            sb.AppendLine("master table size is " + this.Mastertablesize);
            Console.Write(sb.ToString());
        }
    }
}
