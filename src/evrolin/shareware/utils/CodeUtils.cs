using System;
using System.Text;

namespace evrolin.shareware.utils
{
    /// <summary>
    /// Base conversions with digits 0-9 then a-z, plus Unix time helpers.
    /// </summary>
    public sealed class CodeUtils
    {
        private static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        /// <summary>
        /// Left-pads with '0' to at least keta characters. Longer results are kept whole.
        /// </summary>
        public static string IntToN(int a, int sp, int keta)
        {
            string s = ByteToN(BitConverter.GetBytes(a), sp);

            while (s.Length < keta)
            {
                s = "0" + s;
            }

            return s;
        }

        public static string IntToN(int a, int sp)
        {
            return ByteToN(BitConverter.GetBytes(a), sp);
        }

        public static String longToN(long a, int sp)
        {
            return LongByteToN(BitConverter.GetBytes(a), sp);
        }

        public static string ByteToN(byte[] b, int sp)
        {
            // The four bytes are read as unsigned, so a negative int converts as its
            // two's-complement value, e.g. -1 as 4294967295.
            long x = BitConverter.ToUInt32(b, 0);
            long q = x;
            char[] chs = getChar(sp);
            String result = String.Empty;

            long m = 0;

            while (true)
            {
                // The last digit is always emitted, so zero yields "0" rather than an empty
                // string.
                if (q < sp)
                {
                    result = chs[q] + result;
                    break;
                }
                else
                {
                    m = q % sp;
                    q = q / sp;
                    result = chs[m] + result;
                }
            }

            return result;
        }

        public static string LongByteToN(byte[] b, int sp)
        {
            // Expects a non-negative value. A negative one indexes chs with a negative number and
            // throws.
            long x = BitConverter.ToInt64(b, 0);
            long q = x;
            char[] chs = getChar(sp);
            String result = String.Empty;

            long m = 0;

            while (true)
            {
                if (q < sp)
                {
                    result = chs[q] + result;
                    break;
                }
                else
                {
                    m = q % sp;
                    q = q / sp;
                    result = chs[m] + result;
                }
            }

            return result;
        }

        public static int NToInt(string s, int sp)
        {
            return BitConverter.ToInt32(NToByte(s, sp), 0);
        }

        public static long NToLong(string s, int sp)
        {
            return BitConverter.ToInt64(NToLongByte(s, sp), 0);
        }

        /// <summary>
        /// Case-insensitive. A character outside the first sp digits throws
        /// IndexOutOfRangeException. Only the low 32 bits are kept, e.g. base-36 "zzzzz" gives
        /// 60466175.
        /// </summary>
        public static byte[] NToByte(string s, int sp)
        {
            s = s.ToLower();

            char[] cs = getChar(sp);
            long result = 0;

            int length = s.Length;
            int p = 0;
            char ch;
            int index;
            for (int i = length - 1; i >= 0; i--)
            {
                p = length - i - 1;
                ch = s[i];
                index = Array.IndexOf(cs, ch);
                if (index < 0)
                {
                    throw new IndexOutOfRangeException();
                }
                result = result + index * (long)Math.Pow(sp, p);
            }

            uint result2 = (uint)(result & 0xFFFFFFFF);

            byte[] b = BitConverter.GetBytes(result2);

            return b;
        }

        /// <summary>
        /// Same as NToByte, but all 64 bits are kept in an unsigned accumulator.
        /// </summary>
        public static byte[] NToLongByte(string s, int sp)
        {
            s = s.ToLower();

            char[] cs = getChar(sp);
            ulong result = 0;

            int length = s.Length;
            int p = 0;
            char ch;
            int index;
            for (int i = length - 1; i >= 0; i--)
            {
                p = length - i - 1;
                ch = s[i];
                index = Array.IndexOf(cs, ch);
                if (index < 0)
                {
                    throw new IndexOutOfRangeException();
                }
                result = result + (ulong)index * (ulong)Math.Pow(sp, p);
            }

            byte[] b = BitConverter.GetBytes(result);

            return b;
        }

        /// <summary>
        /// Digits for base count: '0'..'9', then letters from 'a'. getChar(36) ends at 'z'; larger
        /// counts run past it.
        /// </summary>
        public static char[] getChar(int count)
        {
            char[] result = new char[count];

            for (int i = 0; i < 10 && i < count; i++)
            {
                result[i] = (char)48;
                result[i] = (char)((int)result[i] + i);
            }

            if (count > 10)
            {
                for (int i = 0; i < count - 10; i++)
                {
                    result[i + 10] = (char)97;
                    result[i + 10] = (char)((int)result[i + 10] + i);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts to UTC first and truncates to whole seconds.
        /// </summary>
        public static long getUnixTime(DateTime dateTime)
        {
            dateTime = dateTime.ToUniversalTime();

            return (long)(dateTime - UNIX_EPOCH).TotalSeconds;
        }

        /// <summary>
        /// Inverse of getUnixTime, returned in local time.
        /// </summary>
        public static DateTime getDateTime(long unixTime)
        {
            DateTime dt = UNIX_EPOCH.AddSeconds(unixTime);
            dt = dt.ToLocalTime();

            return dt;
        }
    }
}
