/*
 * xUnit tests for the data pump reader against its sample dump: big-endian header fields, table
 * records with their data offsets and XML-derived metadata, and unloading rows of several layouts.
 * A long-row body is also parsed directly, and a dump truncated inside the last row is read under
 * a timeout. Captured, Rows and TempDump come from ExpTests through the static import.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using OraDumpReader.Engine;
using Xunit;
using static OraDumpReader.Engine.Tests.ExpTests;

namespace OraDumpReader.Engine.Tests
{
    public class ExpdpTests
    {
        public const string Sample = "expdp_sample.dmp";

        /// <summary>
        /// Built like ExpTests.Open but for ExpdpTables; inside this class, this Open is the one
        /// the calls bind to.
        /// </summary>
        public static ExpdpTables Open(FileStream fs)
        {
            ExpdpTables t = null;
            Captured(() => t = new ExpdpTables(fs));
            return t;
        }

        [Fact]
        public void HeaderReadsBigEndianFields()
        {
            ExpdpHeader h = new ExpdpHeader(File.ReadAllBytes(Sample));

            Assert.Equal(1, h.Version);
            Assert.Equal(0x1234ABCDu, h.Checksum);
            Assert.Equal(42u, h.Pumpid);
            Assert.Equal(74000u, h.Masterobjno);
            Assert.Equal(1, h.Headerblock);
            Assert.Equal(1u, h.FileNumber);
            Assert.Equal(4096u, h.Blocksize);
            Assert.Equal(873, h.Charsetid);
            Assert.Equal(3u, h.Masterblockoffset);
            Assert.Equal(12288ul, h.Mastertablesize);
        }

        [Fact]
        public void TablesReadRecordsAndTheirXml()
        {
            using FileStream fs = File.OpenRead(Sample);
            ExpdpTables t = Open(fs);

            Assert.Equal(2, t.etms.Count);
            ExpdpTableMetadata emp = t.etms[0];
            // Each record's data start is its block base plus a relative offset, with 4096 for the
            // first table and 8192 for the second. This matches the header's 4096-byte block size.
            Assert.Equal(4096 + emp.Relativetabledataoffset, emp.Tabledatafrom);
            Assert.Equal(8192 + t.etms[1].Relativetabledataoffset, t.etms[1].Tabledatafrom);
            Assert.Equal(873, emp.Metadatacharacterset);
            Assert.Equal("EMP", emp.Tx.NAME);
            Assert.Equal("SCOTT", emp.Tx.OWNER_NAME);
            Assert.Equal("74001", emp.Tx.OBJ_NUM);
            Assert.Equal(new[] { "ID", "NAME", "HIRED", "NOTE" }, emp.Tx.ColList.Select(c => c.NAME));
            Assert.Equal(new[] { "NUMBER", "VARCHAR", "DATE", "CLOB" }, emp.Tx.ColList.Select(c => c.DATATYPE));
            Assert.EndsWith("\ncreate table SCOTT.EMP(ID NUMBER,NAME VARCHAR(20),HIRED DATE,NOTE CLOB);", emp.Tx.ResultSQL);
            Assert.Equal("create table SCOTT.DEPT(DEPTNO NUMBER,DNAME VARCHAR(14));", t.etms[1].Tx.ResultSQL.Split('\n')[1]);
            // For EMP, PrintMe reports a data range that ends 57 bytes after Tabledatafrom.
            Assert.Contains("Table data from " + emp.Tabledatafrom + " until " + (emp.Tabledatafrom + 57), Captured(emp.PrintMe));
        }

        [Fact]
        public async Task UnloadDataReadsEveryRowKind()
        {
            using FileStream fs = File.OpenRead(Sample);
            ExpdpTables t = Open(fs);
            DataTable dt = null;

            // A row with a length header, one without, and a long row last.
            Captured(() => dt = t.UnloadData("EMP", 0));
            Assert.Equal(new[] { "115 | ALICE | 15-JAN-2025 10:30:00 AD | hi", "-8 |  | 31-DEC-1999 23:59:59 AD | ", "1 | BOB |  | " }, Rows(dt));

            // A long row whose CLOB has a two-byte length of 256 (FE 01 00).
            byte[] body = new byte[] { 0, 0, 2, 0xC1, 0x02, 0xFF, 0xFF, 0xFE, 1, 0 }
                .Concat(Encoding.BigEndianUnicode.GetBytes(new string('x', 128))).ToArray();
            DataRow longrow = null;
            // ParseLongRowBody is called directly with EMP's column list and dt. The expected
            // result is ID "1", two nulls, and 128 'x' characters, which take 256 bytes in
            // big-endian UTF-16 and so match the stated length.
            Captured(() => longrow = ExpdpTableData.ParseLongRowBody(body, t.etms[0].Tx.ColList, dt));
            Assert.Equal(new object[] { "1", DBNull.Value, DBNull.Value, new string('x', 128) }, longrow.ItemArray);

            // A dump cut short inside EMP's last (long) row gives the rows up to the cut.
            string cut = TempDump(File.ReadAllBytes(Sample)[..(int)(t.etms[0].Tabledatauntil - 3)]);
            // The dump is cut 3 bytes before EMP's Tabledatauntil. Running the read in a Task with
            // WaitAsync makes a reader that never returns fail after 10 seconds instead of hanging
            // the test run.
            Task<DataTable> read = Task.Run(() =>
            {
                using FileStream cs = File.OpenRead(cut);
                DataTable d = null;
                // A limit of 10 is above EMP's row count, so the limit does not cut the result.
                Captured(() => d = Open(cs).UnloadData("EMP", 10));
                return d;
            });
            // dt still holds the full EMP result at this point, so the truncated read must give
            // the same rows.
            Assert.Equal(Rows(dt), Rows(await read.WaitAsync(TimeSpan.FromSeconds(10))));

            Captured(() => dt = t.UnloadData("EMP", 2));
            Assert.Equal(2, dt.Rows.Count);
            Captured(() => dt = t.UnloadData("DEPT", -1));
            Assert.Equal(new[] { "10 | ACCOUNTING", "20 | RESEARCH" }, Rows(dt));
            // The name lookup is case-sensitive here, so "emp" gives null.
            Assert.Null(t.UnloadData("emp", 0));
        }
    }
}
