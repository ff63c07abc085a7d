/*
 * Prints an export file's header and table metadata, then, given a table name, prints that table's
 * rows joined by " | ". A signature check picks the classic export reader or the data pump reader,
 * and both feed the same row printing at the end.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using OraDumpReader.Engine;

// Usage: dotnet run --project example -- FILE [TABLE [ROWLIMIT]]
if (args.Length < 1) { Console.WriteLine("usage: FILE [TABLE [ROWLIMIT]]"); return 1; }
// Without this provider, .NET Core has no code-page encodings such as Windows-1252 or GBK for
// Characterset lookups.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
string table = args.Length > 1 ? args[1] : null;
// Zero when absent; int.Parse throws on a non-numeric limit.
int rowlimit = args.Length > 2 ? int.Parse(args[2]) : 0;
// The whole file is read into memory for header parsing, while fs stays open for the table
// readers.
byte[] bytes = File.ReadAllBytes(args[0]);
using FileStream fs = new FileStream(args[0], FileMode.Open, FileAccess.Read);
DataTable dt = null;

// A classic export has EXPORT: at byte 3; anything else is read as a data pump file.
if (bytes.Length > 10 && Encoding.ASCII.GetString(bytes, 3, 7) == "EXPORT:")
{
    new ExpHeader(bytes).PrintMe();
    ExpTables tables = new ExpTables(fs);
    tables.PrintMe();
    // With no table name, the classic path prints every table's data and stops with exit code 0.
    if (table == null) { tables.PrintData(); return 0; }
    dt = tables.UnloadData(table, rowlimit);
}
else
{
    new ExpdpHeader(bytes).PrintMe();
    ExpdpTables tables = new ExpdpTables(fs);
    foreach (ExpdpTableMetadata etm in tables.etms)
    {
        etm.PrintMe();
        Console.WriteLine(etm.Tx?.ResultSQL);
    }
    if (table == null) { return 0; }
    dt = tables.UnloadData(table, rowlimit);
}

// UnloadData returns null when no table matches the name as given, quotes included for classic
// exports.
if (dt == null) { Console.WriteLine("no rows for " + table); return 1; }
Console.WriteLine("ROWS OF " + table + ":");
foreach (DataRow row in dt.Rows)
{
    Console.WriteLine(string.Join(" | ", row.ItemArray));
}
return 0;
