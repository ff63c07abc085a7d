/*
 * xUnit tests for the classic export reader, run against a sample dump and against small dumps
 * assembled in temp files. The reader's constructors and methods print as they work, so calls are
 * wrapped in Captured to keep or inspect that output. Rows flattens a DataTable into " | "-joined
 * strings for comparison. The tests cover header fields, pairing each CREATE TABLE with its INSERT
 * and bind column list, printed row data including LOB pieces, and unloading by table name with
 * row limits.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using OraDumpReader.Engine;
using Xunit;

// Several tests capture Console output, and ExpHeader keeps its read cursor in a static field.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OraDumpReader.Engine.Tests
{
    public class ExpTests
    {
        public const string Sample = "exp_sample.dmp";

        /// <summary>
        /// Swaps Console.Out for a StringWriter and restores the old writer in finally, even when
        /// the action throws. Because this swaps a process-wide writer, tests cannot run in
        /// parallel.
        /// </summary>
        public static string Captured(Action action)
        {
            TextWriter old = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try { action(); } finally { Console.SetOut(old); }
            return sw.ToString();
        }

        public static string[] Rows(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => string.Join(" | ", r.ItemArray)).ToArray();
        }

        /// <summary>
        /// A byte[] part is written as-is and any other part is cast to string and ASCII-encoded,
        /// so a part of another type throws InvalidCastException. The temp file is left on disk.
        /// </summary>
        public static string TempDump(params object[] parts)
        {
            string path = Path.GetTempFileName();
            MemoryStream m = new MemoryStream();
            foreach (object p in parts) { m.Write(p as byte[] ?? Encoding.ASCII.GetBytes((string)p)); }
            File.WriteAllBytes(path, m.ToArray());
            return path;
        }

        /// <summary>
        /// Builds ExpTables inside Captured so its constructor output is discarded; the lambda
        /// assigns t before it is returned.
        /// </summary>
        public static ExpTables Open(FileStream fs)
        {
            ExpTables t = null;
            Captured(() => t = new ExpTables(fs));
            return t;
        }

        [Fact]
        public void HeaderReadsFieldsAndPrintsStatementLines()
        {
            ExpHeader h = null;
            string printed = Captured(() => h = new ExpHeader(File.ReadAllBytes(Sample)));

            Assert.Equal(873, h.Environment_character_set);
            Assert.Equal("EXPORT:V10.02.01", h.Export_version);
            Assert.Equal(8192, h.Record_length);
            Assert.Equal(2000, h.ExportServer_NCHAR_SETID);
            Assert.Equal(1, h.FileNo);
            Assert.Equal("exp_sample.dmp", h.ExpFileName);
            Assert.Equal("+00:00", h.Exptimezone);
            Assert.Equal("BYTE", h.NLS_LENGTH_SEMANTICS);
            Assert.Equal("INTERPRETED,NON_DEBUG", h.Plsql_compile_flag);
            Assert.Contains("CREATE INDEX \"EMP_ID\" ON \"EMP\" (\"ID\");", printed);
            Assert.Contains("TABLE \"NOTES\";", printed);
            // The header's printed statements include CREATE INDEX and table lines but leave out
            // INSERT statements.
            Assert.DoesNotContain("INSERT", printed);
            Assert.Contains("ExpFileName is exp_sample.dmp", Captured(h.PrintMe));
        }

        [Fact]
        public void TablesPairCreateWithInsertAndReadColumns()
        {
            using FileStream fs = File.OpenRead(Sample);
            ExpTables t = Open(fs);

            // Table names keep their double quotes, and that is the form UnloadData must be given.
            Assert.Equal(new[] { "\"EMP\"", "\"DOCS\"", "\"NOTES\"" }, t.TMS.Select(x => x.TableName));
            ExpTableMetadata emp = t.TMS[0];
            Assert.StartsWith("INSERT INTO \"EMP\"", emp.InsertTableSQL);
            Assert.Equal(new[] { "ID", "NAME", "HIRED" }, emp.ColList.Select(c => c.name));
            // ValueTests shows that SqlType.ResolveColTypetoString names code 2 as NUMBER.
            Assert.Equal(new[] { 2, 1, 12 }, emp.ColList.Select(c => c.datatype));
            Assert.Equal(20, emp.ColList[1].length);
            Assert.Equal(873, emp.ColList[1].character_set_id);
            Assert.False(emp.haslob);
            byte[] all = File.ReadAllBytes(Sample);
            Assert.Equal(0x03, all[emp.datapos]);
            // The last five bytes before dataend are 00 00 FF FF 0A, the same bytes that close
            // each table's data block in the hand-built dumps below.
            Assert.Equal(new byte[] { 0, 0, 0xFF, 0xFF, 0x0A }, all[(int)(emp.dataend - 5)..(int)emp.dataend]);

            ExpTableMetadata docs = t.TMS[1];
            Assert.True(docs.haslob);
            Assert.Equal("BODY", docs.LobColList.Single().name);
            Assert.Equal(0x02, all[docs.datapos]);

            // NOTES has no INSERT statement, so no bind column list is read for it.
            Assert.Null(t.TMS[2].ColList);
            string printed = Captured(t.PrintMe);
            Assert.Contains("BIND information for 3 columns", printed);
            Assert.Contains("BODY col[1] type 112 cset 873", printed);

            // A full export where two schemas each hold a table "T": each CREATE keeps its own INSERT.
            using FileStream two = File.OpenRead(TempDump(
                "\nCONNECT A\nCREATE TABLE \"T\" (\"N\" NUMBER)\nINSERT INTO \"T\" (\"N\") VALUES (:1)\n",
                new byte[] { 1, 0, 2, 0, 22, 0, 0, 0, 0, 0, 2, 0, 0xC1, 0x02, 0, 0, 0xFF, 0xFF, 0x0A },
                "CONNECT B\nCREATE TABLE \"T\" (\"N\" NUMBER, \"M\" NUMBER)\nINSERT INTO \"T\" (\"N\", \"M\") VALUES (:1, :2)\n",
                new byte[] { 2, 0, 2, 0, 22, 0, 2, 0, 22, 0, 0, 0, 0, 0, 2, 0, 0xC1, 0x03, 0xFE, 0xFF, 0, 0, 0xFF, 0xFF, 0x0A }, "EXIT\n"));
            // Each CONNECT section declares its own "T", with one and two columns respectively,
            // and the reader keeps them as separate entries. Unloading "\"T\"" yields the single
            // row of the first one.
            t = Open(two);
            Assert.Equal(new[] { 1, 2 }, t.TMS.Select(x => x.ColList.Count));
            DataTable dt = null;
            Captured(() => dt = t.UnloadData("\"T\"", 0));
            Assert.Equal(new[] { "1" }, Rows(dt));
        }

        [Fact]
        public void MetadataPrintsTableWithoutInsert()
        {
            using FileStream fs = File.OpenRead(Sample);
            ExpTables t = Open(fs);

            string printed = Captured(t.TMS[2].PrintMe);

            Assert.Contains("TableName is \"NOTES\"", printed);
            Assert.DoesNotContain("BIND", printed);
        }

        [Fact]
        public void PrintDataPrintsEveryRowAndLobPieces()
        {
            using FileStream fs = File.OpenRead(Sample);
            ExpTables t = Open(fs);

            // Drops the per-column debug lines.
            string[] lines = Captured(t.PrintData).Split(Environment.NewLine)
                .Where(l => !l.Contains("System.Byte[]")).ToArray();

            // Each table gets a heading line, then each row is printed comma-terminated with NULL
            // for null values. LOB DATA lines come before the row that holds them, and the final
            // empty entry comes from splitting the trailing newline.
            Assert.Equal(new[] { "\"EMP\" TABLE DATA: ", "115,ALICE,15-JAN-2025 10:30:00 AD,", "-8,NULL,31-DEC-1999 23:59:59 AD,", "1,Zoë,NULL,",
                "\"DOCS\" TABLE DATA: ", "LOB DATA: hello", "1,CLOB,", "LOB DATA: world", "2,CLOB,", "\"NOTES\" TABLE DATA: ", "" }, lines);

            // A CHAR column is printed in its place, as VARCHAR is.
            using FileStream chars = File.OpenRead(TempDump(
                "\nCREATE TABLE \"C\" (\"K\" CHAR(2), \"N\" NUMBER)\nINSERT INTO \"C\" (\"K\", \"N\") VALUES (:1, :2)\n",
                new byte[] { 2, 0, 96, 0, 2, 0, 0x69, 0x03, 1, 0, 2, 0, 22, 0, 0, 0, 0, 0, 2, 0, 0x41, 0x42, 2, 0, 0xC1, 0x02, 0, 0, 0xFF, 0xFF, 0x0A }, "EXIT\n"));
            // The CHAR value AB keeps its column position ahead of the NUMBER value.
            Assert.Contains("AB,1,", Captured(Open(chars).PrintData).Split(Environment.NewLine));
        }

        [Fact]
        public void UnloadDataReturnsRowsByName()
        {
            // Decoding the row values may need code-page encodings, so the provider is registered
            // first.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            using FileStream fs = File.OpenRead(Sample);
            ExpTables t = Open(fs);

            DataTable dt = null;
            Captured(() => dt = t.UnloadData("\"EMP\"", 0));
            Assert.Equal(new[] { "ID", "NAME", "HIRED" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // A null cell joins as an empty string, but the next assertion shows it is stored as
            // DBNull.
            Assert.Equal(new[] { "115 | ALICE | 15-JAN-2025 10:30:00 AD", "-8 |  | 31-DEC-1999 23:59:59 AD", "1 | Zoë | " },
                Rows(dt));
            Assert.Equal(DBNull.Value, dt.Rows[1]["NAME"]);

            // A positive row limit caps the rows returned. With -1, DOCS still returns at least
            // two rows, and its CLOB cell holds the text "CLOB pointer".
            Captured(() => dt = t.UnloadData("\"EMP\"", 2));
            Assert.Equal(2, dt.Rows.Count);
            Captured(() => dt = t.UnloadData("\"DOCS\"", -1));
            Assert.Equal(new object[] { "2", "CLOB pointer" }, dt.Rows[1].ItemArray);
            // An unquoted name does not match, and NOTES, which has no INSERT, also gives null.
            Assert.Null(t.UnloadData("EMP", 0));
            Assert.Null(t.UnloadData("\"NOTES\"", 0));
        }

        [Fact]
        public void LongLengthColumnIsRead()
        {
            // A LONG column whose value comes with FA FF and a 4-byte length, then a NULL row.
            using FileStream fs = File.OpenRead(TempDump(
                "\nCREATE TABLE \"T\" (\"L\" LONG)\nINSERT INTO \"T\" (\"L\") VALUES (:1)\n",
                new byte[] { 1, 0, 8, 0, 0, 0x80, 0, 0, 0, 0 }, new byte[] { 0xFA, 0xFF, 3, 0, 0, 0 }, "abc",
                new byte[] { 0, 0, 0xFE, 0xFF, 0, 0, 0xFF, 0xFF, 0x0A }, "EXIT\n"));
            DataTable dt = null;
            // Two rows are expected: the LONG value "abc" read through its 4-byte length, and a
            // NULL row.
            Captured(() => dt = Open(fs).UnloadData("\"T\"", 0));

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("abc", dt.Rows[0]["L"]);
            Assert.Equal(DBNull.Value, dt.Rows[1]["L"]);
        }
    }
}
