/*
 * Checks the static value decoders. SqlType turns hex strings of stored NUMBER, DATE and TIMESTAMP
 * bytes into display text, maps type codes to names, and returns null on malformed input.
 * Characterset maps ids to names and .NET encodings and decodes raw bytes with them.
 */
using System.Text;
using OraDumpReader.Engine;
using Xunit;

namespace OraDumpReader.Engine.Tests
{
    public class ValueTests
    {
        [Fact]
        public void SqlTypeDecodesNumberDateTimestampAndTypeNames()
        {
            Assert.Equal("115", SqlType.parserNumber("C20210"));
            Assert.Equal("1", SqlType.parserNumber("C102"));
            Assert.Equal("-8", SqlType.parserNumber("3E5D66"));
            Assert.Equal("0", SqlType.parserNumber("80"));
            Assert.Equal("1.5", SqlType.parserNumber("C10233"));
            Assert.Equal("10000", SqlType.parserNumber("C302"));
            Assert.Equal("0.001", SqlType.parserNumber("BF0B"));
            Assert.Equal("-0.0047", SqlType.parserNumber("403666"));
            Assert.Equal("15-JAN-2025 10:30:00 AD", SqlType.parseDate("787D010F0B1F01"));
            Assert.Equal("01-JAN-4712 00:00:00 BC", SqlType.parseDate("35580101010101"));
            // An 11-byte timestamp prints its fraction to nine digits, and a 7-byte one prints
            // .000000000.
            Assert.Equal("15-JAN-2025 10:30:00.000500000 AD", SqlType.parseTimestamp("787D010F0B1F010007A120"));
            Assert.Equal("15-JAN-2025 10:30:00.000000000 AD", SqlType.parseTimestamp("787D010F0B1F01"));
            Assert.Equal("NUMBER", SqlType.ResolveColTypetoString(2));
            Assert.Equal("CLOB", SqlType.ResolveColTypetoString(112));
            // An unmapped code returns "UNKNOWN" rather than throwing.
            Assert.Equal("UNKNOWN", SqlType.ResolveColTypetoString(999));
        }

        [Fact]
        public void SqlTypeRefusesInvalidValues()
        {
            // Bad input gives null rather than an exception: an empty string, a five-character hex
            // string, non-hex text, an out-of-range or short date, and an 8-byte timestamp.
            Assert.Null(SqlType.parserNumber(""));
            Assert.Null(SqlType.parserNumber("C1020"));
            Assert.Null(SqlType.parserNumber("C265"));
            Assert.Null(SqlType.parserNumber("ZZ"));
            Assert.Null(SqlType.parseDate("787D0D0F0B1F01"));
            Assert.Null(SqlType.parseDate("787D0120010101"));
            Assert.Null(SqlType.parseDate("787D010F"));
            Assert.Null(SqlType.parseTimestamp("787D010F0B1F0100"));
        }

        [Fact]
        public void CharactersetNamesIdsAndDecodesBytes()
        {
            // Needed so the gbk and Windows-1252 lookups below resolve on .NET Core.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // dict holds the character set names, while GetEncodingName returns the .NET encoding
            // name that GetValue decodes with.
            Assert.Equal("AL32UTF8", Characterset.dict[873]);
            Assert.Equal("gbk", Characterset.GetEncodingName(852));
            Assert.Equal("Windows-1252", Characterset.GetEncodingName(1252));
            Assert.Equal("utf-8", Characterset.GetEncodingName(873));
            Assert.Equal("中文", Characterset.GetValue(new byte[] { 0xD6, 0xD0, 0xCE, 0xC4 }, 852));
            Assert.Equal("€é", Characterset.GetValue(new byte[] { 0x80, 0xE9 }, 1252));
            Assert.Equal("é", Characterset.GetValue(new byte[] { 0xC3, 0xA9 }, 873));
        }
    }
}
