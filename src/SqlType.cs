/*
 * Turns values read from a dump into display text: column type codes into names, and hex strings
 * of date, timestamp and number bytes into readable strings. parseTimestamp builds on parseDate.
 * Each parser returns null when the input has the wrong length, a field is out of range, or
 * parsing throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace OraDumpReader.Engine
{
    public class SqlType
    {
        /// <summary>
        /// Index 0 is empty so that a month number from 1 to 12 indexes its name directly.
        /// </summary>
        private static readonly String[] monthDesc = { "", "JAN", "FEB", "MAR", "APR", "MAY", "JUN",
			"JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };


        /// <summary>
        /// Both 96 and 60 map to CHAR; any code missing here resolves to "UNKNOWN".
        /// </summary>
        public static Dictionary<int, string> coltypemap =

    new Dictionary<int, string>() { { 1, "VARCHAR" },
        { 2, "NUMBER" },
        { 12, "DATE" },
        { 112, "CLOB" },
        { 96, "CHAR" },
        { 113, "BLOB" },
        { 8, "LONG" },
        { 24, "LONG RAW" },
        { 60, "CHAR"} };


        /// <summary>
        /// Scans every entry rather than doing a lookup, which gives the same result as TryGetValue
        /// with "UNKNOWN" as the default.
        /// </summary>
        public static String ResolveColTypetoString(int coltype)
        {
            foreach (KeyValuePair<int, string> kv in coltypemap)
            {
                if (kv.Key == coltype)
                    return kv.Value;
            }

            return "UNKNOWN";
        }

        /// <summary>
        /// Takes 14 or 22 hex characters: the first 14 are a date for parseDate, and the last 8 are
        /// the fractional seconds in hex. Example: a date giving 31-DEC-2019 23:59:59 AD plus
        /// 0001E240 yields 31-DEC-2019 23:59:59.000123456 AD, while 14 characters give nine zeros
        /// instead.
        /// </summary>
        public static String parseTimestamp(String dataStr)
        {
            int length = dataStr.Length;

            if (length != 22 && length != 14)
            {
                return null;
            }

            String wholeDate = parseDate(dataStr.Substring(0, 14));
            if (wholeDate == null)
            {
                return null;
            }

            try
            {
                StringBuilder ts = new StringBuilder(64);
                ts.Append(wholeDate.Trim());

                //value of the ZONE
                String zone = wholeDate.Substring(wholeDate.Length - 2).Trim();

                ts.Remove(ts.Length - 1, 1);
                ts.Remove(ts.Length - 1, 1);
                ts.Remove(ts.Length - 1, 1);

                ts.Append('.');

                if (length != 14)
                {
                    // The hex value is printed in decimal and left-padded with zeros to nine
                    // digits, e.g. 0001E240 is 123456, which becomes 000123456; a value nine or
                    // more digits long is used as is.
                    int rawFracSec = int.Parse(dataStr.Substring(14), NumberStyles.HexNumber);
                    StringBuilder temp = new StringBuilder(16);
                    temp.Append(rawFracSec);
                    int len = temp.Length;

                    if (len < 9)
                    {
                        int l1 = 9 - len;
                        temp.Remove(0, temp.Length);

                        for (int i = 0; i < l1; i++)
                        {
                            temp.Append('0');
                        }

                        temp.Append(rawFracSec);
                    }
                    ts.Append(temp.ToString());
                }
                else
                {
                    ts.Append("000000000");
                }

                ts.Append(' ');
                ts.Append(zone);

                return ts.ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in parsing timestamp type.");
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads seven hex byte pairs: two year parts each stored plus 100, then month and day,
        /// then hour, minute and second each stored plus 1. Example: 78770C1F183C3C gives y1 20, y2
        /// 19, month 12, day 31 and 23:59:59, so the result is 31-DEC-2019 23:59:59 AD.
        /// </summary>
        public static String parseDate(String dataStr)
        {

            // year, month, day, hour, minute, second
            if (dataStr.Length != 14) // 7 * 2
                return null;

            StringBuilder c1 = new StringBuilder(4);
            StringBuilder date = new StringBuilder(32);

            try
            {
                c1.Append(dataStr[0]);
                c1.Append(dataStr[1]);
                int y1 = int.Parse(c1.ToString(), NumberStyles.HexNumber) - 100;
                c1.Remove(0, c1.Length);

                c1.Append(dataStr[2]);
                c1.Append(dataStr[3]);
                int y2 = int.Parse(c1.ToString(), NumberStyles.HexNumber) - 100;
                c1.Remove(0, c1.Length);

                c1.Append(dataStr[4]);
                c1.Append(dataStr[5]);
                int m = int.Parse(c1.ToString(), NumberStyles.HexNumber);
                c1.Remove(0, c1.Length);

                c1.Append(dataStr[6]);
                c1.Append(dataStr[7]);
                int d = int.Parse(c1.ToString(), NumberStyles.HexNumber);
                c1.Remove(0, c1.Length);

                c1.Append(dataStr[8]);
                c1.Append(dataStr[9]);
                int h = int.Parse(c1.ToString(), NumberStyles.HexNumber) - 1; // 24 hour clock
                c1.Remove(0, c1.Length);

                c1.Append(dataStr[10]);
                c1.Append(dataStr[11]);
                int mn = int.Parse(c1.ToString(), NumberStyles.HexNumber) - 1;
                c1.Remove(0, c1.Length);

                c1.Append(dataStr[12]);
                c1.Append(dataStr[13]);
                int s = int.Parse(c1.ToString(), NumberStyles.HexNumber) - 1;
                c1.Remove(0, c1.Length);

                //check negative?
                if (y1 < 0 && y2 > 0)
                {
                    y2 = 100 - y2;
                    y1++;
                }

                // Month must be 1 to 12 and day 1 to 31 (the day is not checked against the
                // month); hour must be 0 to 23, and minute and second 0 to 59. Any failure returns
                // null rather than throwing.
                if (m > 12 || m < 1)
                    return null;

                if (d < 1 || d > 31)
                    return null;

                if (h >= 24 || h < 0)
                    return null;

                if (mn >= 60 || mn < 0)
                    return null;

                if (s >= 60 || s < 0)
                    return null;

                // insert into the DATE type
                if (d < 10)
                {
                    date.Append('0');
                    date.Append(d);
                }
                else
                {
                    date.Append(d);
                }

                date.Append('-');

                date.Append(monthDesc[m]);
                date.Append('-');

                c1.Append(y1 >= 0 ? y1 : -y1);
                if (c1.Length == 1)
                    c1.Insert(0, '0');

                date.Append(c1);
                c1.Remove(0, c1.Length);
                c1.Append(y2 >= 0 ? y2 : -y2);

                if (c1.Length == 1)
                    c1.Insert(0, '0');

                date.Append(c1);
                date.Append(' ');

                if (h < 10)
                {
                    date.Append('0');
                    date.Append(h);
                }
                else
                {
                    date.Append(h);
                }

                date.Append(':');

                if (mn < 10)
                {
                    date.Append('0');
                    date.Append(mn);
                }
                else
                {
                    date.Append(mn);
                }

                date.Append(':');

                if (s < 10)
                {
                    date.Append('0');
                    date.Append(s);
                }
                else
                {
                    date.Append(s);
                }

                date.Append(' ');

                if (y1 >= 0)
                    date.Append("AD");
                else
                    date.Append("BC");

                return date.ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine("error in parseDate " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Input is hex text: the first byte holds the sign and a base-100 exponent, and each later
        /// byte holds one base-100 digit pair. The length must be even and from 2 to 42 characters,
        /// and "80" alone is zero.
        /// </summary>
        public static String parserNumber(String dataStr)
        {
            int length = dataStr.Length;

            if (length > 42 || length % 2 != 0 || length == 0)
            {
                return null;
            }

            if (dataStr.Equals("80", StringComparison.OrdinalIgnoreCase))
            {
                return "0";
            }

            try
            {

                int pos = 0;
                char tmpC1, tmpC2;
                StringBuilder tmpNum = new StringBuilder(4);

                tmpC1 = dataStr[pos];
                pos++;
                tmpC2 = dataStr[pos];
                pos++;
                tmpNum.Append(tmpC1);
                tmpNum.Append(tmpC2);

                int firstByte = int.Parse(tmpNum.ToString(), NumberStyles.HexNumber);

                // When the top bit is set the number is positive: the exponent is (firstByte &
                // 0x7f) - 65 and each digit byte is stored plus 1. Example C10233: exp is 0, 02
                // gives 01 and 33 gives 50 after the point, so the result is 01.50, which the
                // cleanup at the end turns into 1.5.
                int firstBit = firstByte & 0x80;

                int offset = 65;

                int int1, exp;
                String prefix = "";
                StringBuilder result = new StringBuilder(16);
                Boolean hasDecimalPt = false;

                int oldexp;

                if (firstBit != 0)
                {
                    exp = (firstByte & 0x7f) - offset;
                    oldexp = exp;

                    while (pos < length)
                    {
                        tmpNum.Remove(0, tmpNum.Length);
                        tmpC1 = dataStr[pos];
                        pos++;
                        tmpC2 = dataStr[pos];
                        pos++;
                        tmpNum.Append(tmpC1);
                        tmpNum.Append(tmpC2);
                        int1 = int.Parse(tmpNum.ToString(), NumberStyles.HexNumber);
                        int1 -= 1;

                        // exp drops by one per digit pair, and the point goes before the pair read
                        // when exp is -1, so pairs read at exp 0 and above form the integer part.
                        if (exp == -1)  //adding decimal point
                        {
                            hasDecimalPt = true;
                            result.Append('.');
                            if (int1 <= 9 && int1 >= 0)
                            {
                                result.Append('0');
                                result.Append(int1);
                            }

                            else if (int1 > 9 && int1 < 100)
                            {
                                result.Append(int1);
                            }

                            else
                            {
                                // A digit pair outside 0 to 99 is not a valid digit, so null is
                                // returned.
                                return null;
                            }
                        }

                        else
                        {
                            if (int1 <= 9 && int1 >= 0)
                            {
                                result.Append('0');
                                result.Append(int1);
                            }
                            else if (int1 > 9 && int1 < 100)
                            {
                                result.Append(int1);
                            }
                            else
                            {
                                return null;
                            }
                        }

                        exp--;
                    }

                    // Trailing zero pairs are not stored, so for a positive exponent the integer
                    // part is padded to 2 * oldexp + 2 digits. Example C202: exp is 1 and the
                    // single pair is 01, padded to 0100; the leading zero is removed later, giving
                    // 100.
                    if (oldexp != 0)
                    {
                        if (oldexp > 0)
                        {
                            if (result.Length < 2 * oldexp + 2)
                            {
                                int l1 = (2 * oldexp + 2) - result.Length;

                                for (int i = 0; i < l1; i++)
                                {
                                    result.Append('0');
                                }
                            }
                        }
                        else
                        {
                            // A negative exponent with no point yet means all digits lie after the
                            // point with -oldexp - 1 zero pairs before them. Example BF06: exp is
                            // -2 and the pair 05 adds no point, so the result is 0., two zeros,
                            // then 05, which is 0.0005.
                            if (!hasDecimalPt)
                            {
                                hasDecimalPt = true;
                                int newLength = (2 * (-oldexp) + 2);
                                StringBuilder tempSB = new StringBuilder(newLength);
                                tempSB.Append('0');
                                tempSB.Append('.');
                                int l2 = newLength - 4;

                                for (int i = 0; i < l2; i++)
                                {
                                    tempSB.Append('0');
                                }

                                tempSB = tempSB.Append(result);
                                result = tempSB;
                            }
                        }
                    }

                }
                else
                {
                    // With the top bit clear the number is negative: the exponent comes from the
                    // inverted first byte, each digit is 101 minus the stored byte, and a 66 byte
                    // ends the digits. Example 3E6466: exp is 0, 64 gives 1 and 66 stops the loop,
                    // so the result is -1.
                    exp = ((~firstByte) & 0x7f) - offset;
                    prefix = "-";
                    oldexp = exp;

                    while (pos < length)
                    {
                        tmpNum.Remove(0, tmpNum.Length);
                        tmpC1 = dataStr[pos];
                        pos++;
                        tmpC2 = dataStr[pos];
                        pos++;
                        tmpNum.Append(tmpC1);
                        tmpNum.Append(tmpC2);

                        if (tmpNum.ToString().Equals("66", StringComparison.OrdinalIgnoreCase))
                        {
                            break; // end byte
                        }

                        int1 = int.Parse(tmpNum.ToString(), NumberStyles.HexNumber);
                        int1 = 101 - int1;

                        if (exp == -1)
                        {
                            hasDecimalPt = true;
                            result.Append('.');
                            if (int1 <= 9 && int1 >= 0)
                            {
                                result.Append('0');
                                result.Append(int1);
                            }
                            else if (int1 > 9 && int1 < 100)
                            {
                                result.Append(int1);
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            if (int1 <= 9 && int1 >= 0)
                            {
                                result.Append('0');
                                result.Append(int1);
                            }
                            else if (int1 > 9 && int1 < 100)
                            {
                                result.Append(int1);
                            }
                            else
                            {
                                return null;
                            }
                        }

                        exp--;
                    }

                    if (oldexp != 0)
                    {
                        if (oldexp > 0)
                        {
                            if (result.Length < 2 * oldexp + 2)
                            {
                                int l1 = 2 * oldexp + 2 - result.Length;

                                for (int i = 0; i < l1; i++)
                                {
                                    result.Append('0');
                                }
                            }

                        }
                        else
                        {
                            if (!hasDecimalPt)
                            {
                                hasDecimalPt = true;
                                int newLength = (2 * (-oldexp) + 2);
                                StringBuilder tempSB = new StringBuilder(newLength);
                                tempSB.Append('0');
                                tempSB.Append('.');
                                int l2 = newLength - 4;

                                for (int i = 0; i < l2; i++)
                                {
                                    tempSB.Append('0');
                                }

                                tempSB = tempSB.Append(result);
                                result = tempSB;
                            }

                        }
                    }

                }

                // Each pair was written as two digits, so one leading 0 is dropped unless it comes
                // right before the point, and one trailing 0 is dropped only when there is a
                // point, so 01.50 becomes 1.5.
                if (result[0] == '0' && result[1] != '.')
                {
                    result.Remove(0, 1);
                }

                if ((result[result.Length - 1] == '0') & hasDecimalPt)
                {
                    result.Remove(result.Length - 1, 1);
                }


                // A value below one whose point came from the loop starts with '.', e.g. C006
                // gives .05, so a 0 is put in front to give 0.05.
                if (result[0] == '.')
                {
                    result.Insert(0, '0');
                }

                // prefix is "-" only when the negative branch ran.
                return prefix + result;
            }
            catch (Exception e)
            {
                Console.WriteLine("cannot parse as number: " + dataStr + " " + e.Message);
                return null;
            }
        }

    }


}
