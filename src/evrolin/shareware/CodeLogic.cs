using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

using evrolin.shareware.data;
using evrolin.shareware.utils;

namespace evrolin.shareware
{
    /// <summary>
    /// Issues and checks codes made of four base-36 groups, and builds and reads date-based trial
    /// codes.
    /// </summary>
    public class CodeLogic
    {
        /// <summary>
        /// Four groups of five uppercase base-36 characters joined by hyphens, 23 characters in
        /// all. Lowercase input does not match.
        /// </summary>
        private const string regCodePattern = @"^(?<code1>[0-9A-Z]{5})-(?<code2>[0-9A-Z]{5})-(?<code3>[0-9A-Z]{5})-(?<code4>[0-9A-Z]{5})$";
        private static Regex regExCode = new Regex(regCodePattern);

        public AnalyzeInfo codeAnalyze(string shareCode)
        {
            if (shareCode == null || shareCode.Length != 23)
            {
                throw new Exception("不正なシェアウェアコードです。");
            }

            AnalyzeInfo info = new AnalyzeInfo();

            Match m = regExCode.Match(shareCode);

            if (!m.Success)
            {
                throw new Exception("不正なシェアウェアコードです。");
            }

            String c1 = m.Groups["code1"].ToString();
            String c2 = m.Groups["code2"].ToString();
            String c3 = m.Groups["code3"].ToString();
            String c4 = m.Groups["code4"].ToString();

            // Each group decodes to the low 32 bits of its base-36 value. Five digits reach at
            // most 36^5-1 = 60466175.
            int n1 = CodeUtils.NToInt(c1, 36);
            int n2 = CodeUtils.NToInt(c2, 36);
            int n3 = CodeUtils.NToInt(c3, 36);
            int n4 = CodeUtils.NToInt(c4, 36);

            int tmp1 = n1;
            int tmp2 = n2;
            int tmp3 = n3;

            // Each number splits by 10,000,000, then 100,000, then 1000. E.g. 23,045,012 gives 2,
            // 30, 45 and 12.
            int flag1 = (int)(tmp1 / 10000000);
            tmp1 = tmp1 % 10000000;
            int appWithShiftCode = (int)(tmp1 / 100000);
            int appId = appWithShiftCode;
            tmp1 = tmp1 % 100000;
            int majorVersionWithShiftCode = (int)(tmp1 / 1000);
            int majorVersion = majorVersionWithShiftCode;
            int minorVersion = tmp1 % 1000;

            int flag2 = (int)(tmp2 / 10000000);
            tmp2 = tmp2 % 10000000;
            int appShiftCode = (int)(tmp2 / 100000);
            int userCodeWithShiftCode = tmp2 % 100000;

            int flag3 = (int)(tmp3 / 10000000);
            tmp3 = tmp3 % 10000000;
            int majorVersionShiftCode = (int)(tmp3 / 100000);
            int userShiftCode = tmp3 % 100000;

            // Inverts the weighted sums built in codePublish. E.g. flags app 1, major 0, user 1
            // are issued as 3, 2, 5, and (27-12+20)/35 gives back 1.
            int appFlagCode = (flag1 * 9 - flag2 * 6 + flag3 * 4) / 35;
            int majorVersionFlagCode = (flag1 * 4 + flag2 * 9 - flag3 * 6) / 35;
            int userFlagCode = (-flag1 * 6 + flag2 * 4 + flag3 * 9) / 35;

            info.appShiftCode = appShiftCode;
            info.majorShiftCode = majorVersionShiftCode;
            info.userShiftCode = userShiftCode;

            info.appFlagCode = appFlagCode;
            info.majorFlagCode = majorVersionFlagCode;
            info.userFlagCode = userFlagCode;

            // Group four is a check. It is rebuilt from the decoded parts, and any mismatch
            // rejects the code.
            int number4 = (appFlagCode * 2 + userFlagCode * 2 + majorVersionFlagCode) * 10000000 + majorVersion * 100000 + appId * 10000 + minorVersion * 1000 + userCodeWithShiftCode;

            if (number4 != n4)
            {
                throw new Exception("不正なシェアウェアコードです。");
            }

            // Flag 1 means a non-negative shift was added on issue, so it is subtracted here. Flag
            // 0 means a negative shift was stored as its absolute value, so it is added back.
            if (appFlagCode == 1)
            {
                info.appId = appId - appShiftCode;
            }
            else
            {
                info.appId = appId + appShiftCode;
            }

            if (majorVersionFlagCode == 1)
            {
                info.majorVersion = majorVersion - majorVersionShiftCode;
            }
            else
            {
                info.majorVersion = majorVersion + majorVersionShiftCode;
            }

            info.minorVersion = minorVersion;

            if (userFlagCode == 1)
            {
                info.userCode = userCodeWithShiftCode - userShiftCode;
            }
            else
            {
                info.userCode = userCodeWithShiftCode + userShiftCode;
            }

            return info;
        }

        /// <summary>
        /// App id, major version and user code each get a random shift. The shifted values and the
        /// shift sizes with their sign flags go into the groups, and group four repeats the values
        /// as a check.
        /// </summary>
        public string codePublish(CodeInfo codeInfo)
        {
            string result = "";

            int appShiftCode = createAppShiftCode(codeInfo.appInfo.appId);
            int majorVersionShiftCode = createMajorVersionShiftCode(codeInfo.appInfo.majorVersion);
            int userShiftCode = createUserShiftCode(codeInfo.userCode);

            int appIdWithShiftcode = codeInfo.appInfo.appId + appShiftCode;
            int majorVersionWithShiftcode = codeInfo.appInfo.majorVersion + majorVersionShiftCode;
            int userCodeWithShiftcode = codeInfo.userCode + userShiftCode;

            // Flag 1 marks a shift of zero or more. A negative shift is stored as its absolute
            // value with flag 0.
            int flagApp = 1;
            if (appShiftCode < 0)
            {
                flagApp = 0;
                appShiftCode = Math.Abs(appShiftCode);
            }

            int flagMajor = 1;
            if (majorVersionShiftCode < 0)
            {
                flagMajor = 0;
                majorVersionShiftCode = Math.Abs(majorVersionShiftCode);
            }

            int flagUser = 1;
            if (userShiftCode < 0)
            {
                flagUser = 0;
                userShiftCode = Math.Abs(userShiftCode);
            }

            // Each group combines two flags with weights 3 and 2, which codeAnalyze solves back to
            // single flags.
            int number1 = (flagApp * 3 + flagMajor * 2) * 10000000 + appIdWithShiftcode * 100000 + majorVersionWithShiftcode * 1000 + codeInfo.appInfo.minorVersion;
            int number2 = (flagMajor * 3 + flagUser * 2) * 10000000 + appShiftCode * 100000 + userCodeWithShiftcode;
            int number3 = (flagUser * 3 + flagApp * 2) * 10000000 + majorVersionShiftCode * 100000 + userShiftCode;
            int number4 = (flagApp * 2 + flagUser * 2 + flagMajor) * 10000000 + majorVersionWithShiftcode * 100000 + appIdWithShiftcode * 10000 + codeInfo.appInfo.minorVersion * 1000 + userCodeWithShiftcode;

            result = CodeUtils.IntToN(number1, 36);
            result = result + "-" + CodeUtils.IntToN(number2, 36);
            result = result + "-" + CodeUtils.IntToN(number3, 36);
            result = result + "-" + CodeUtils.IntToN(number4, 36);

            // IntToN yields lowercase letters; they are upper-cased to match the check pattern.
            result = result.ToUpper();

            return result;
        }

        /// <summary>
        /// Picks a shift so that appId plus shift lies in 1..99. E.g. appId 10 allows shifts
        /// -9..89.
        /// </summary>
        private int createAppShiftCode(int appId)
        {
            int min = (-appId) + 1;
            int max = 99 - appId;
            byte[] buf = new byte[1];

            int range = max - min;
            int shift = -1;

            RNGCryptoServiceProvider r = new RNGCryptoServiceProvider();

            // Draws are repeated until one falls in 0..range, so every shift is equally likely.
            // range must stay within 0..255 for a single byte.
            while (shift < 0 || shift > range)
            {
                r.GetBytes(buf);
                shift = (int)buf[0];
            }

            shift = shift + min;

            return shift;
        }

        private int createMajorVersionShiftCode(int majorVersion)
        {
            int min = (-majorVersion) + 1;
            int max = 99 - majorVersion;
            byte[] buf = new byte[1];

            int range = max - min;
            int shift = -1;

            RNGCryptoServiceProvider r = new RNGCryptoServiceProvider();

            while (shift < 0 || shift > range)
            {
                r.GetBytes(buf);
                shift = (int)buf[0];
            }

            shift = shift + min;

            return shift;
        }

        /// <summary>
        /// Same scheme for user codes up to 99999. Four random bytes are read as a signed int and
        /// redrawn until they fall in 0..range.
        /// </summary>
        private int createUserShiftCode(int userCode)
        {
            int min = (-userCode) + 1;
            int max = 99999 - userCode;
            byte[] buf = new byte[4];

            int range = max - min;
            int shift = -1;

            RNGCryptoServiceProvider r = new RNGCryptoServiceProvider();

            while (shift < 0 || shift > range)
            {
                r.GetBytes(buf);
                shift = BitConverter.ToInt32(buf, 0);
            }

            shift = shift + min;

            return shift;
        }

        public int createTrialParam()
        {
            Random r = new Random();

            // Next's upper bound is exclusive, so the value lies in 10001..65534.
            int param = r.Next(10001, 65535);

            return param;
        }

        /// <summary>
        /// Splits the Unix time by trialParam into quotient and remainder, and each of those into
        /// high and low bytes. These are packed with a term holding the sum of the four parts,
        /// which getTrialDate checks.
        /// </summary>
        public string trialCodePublish(DateTime trialDate, int trialParam)
        {
            long unixTime = CodeUtils.getUnixTime(trialDate);

            long q = unixTime / trialParam;
            long m = unixTime - (trialParam * q);

            long q1 = q / 256L;
            long q2 = q - (q1 * 256L);

            long m1 = m / 256L;
            long m2 = m - (m1 * 256L);

            long t0 = ((q2 * 256L + m1) * 500000L + m2 * 1000L + q1) * trialParam + (q1 + q2 + m1 + m2);

            string trialCode = CodeUtils.longToN(t0, 36);

            return trialCode;
        }

        /// <summary>
        /// Reverses trialCodePublish with the same trialParam. It throws when the remainder does
        /// not equal the sum of the four recovered parts.
        /// </summary>
        public DateTime getTrialDate(string trialCode, int trialParam)
        {
            long t0 = CodeUtils.NToLong(trialCode, 36);

            long q0 = t0 / trialParam;

            long q1 = q0 / 500000L;
            long q2 = q0 - (q1 * 500000L);

            long m0 = q1 / 256L;
            long m1 = q1 - (m0 * 256L);

            long m2 = q2 / 1000L;
            long m3 = q2 - (m2 * 1000L);

            long x1 = m3 * 256L + m0;
            long x2 = m1 * 256L + m2;

            long o = t0 - (q0 * trialParam);

            if (o != (m3 + m0 + m1 + m2))
            {
                throw new Exception("不正なトライアルコードです。");
            }

            long unixTime = x1 * trialParam + x2;

            // The result is in local time.
            DateTime dateTime = CodeUtils.getDateTime(unixTime);

            return dateTime;
        }
    }
}
