namespace evrolin.shareware.data
{
    /// <summary>
    /// Output of codeAnalyze: the decoded values plus the shifts and 0/1 flags used to recover
    /// them.
    /// </summary>
    public class AnalyzeInfo
    {
        public int appId { get; set; }
        public int majorVersion { get; set; }
        public int minorVersion { get; set; }
        public int userCode { get; set; }
        public int appShiftCode { get; set; }
        public int majorShiftCode { get; set; }
        public int userShiftCode { get; set; }
        public int appFlagCode { get; set; }
        public int majorFlagCode { get; set; }
        public int userFlagCode { get; set; }

        /// <summary>
        /// A field-by-field copy. All members are ints, so the copy shares no state with the
        /// source.
        /// </summary>
        public AnalyzeInfo clone()
        {
            AnalyzeInfo appInfo = new AnalyzeInfo();

            appInfo.appFlagCode = appFlagCode;
            appInfo.appId = appId;
            appInfo.appShiftCode = appShiftCode;
            appInfo.majorFlagCode = majorFlagCode;
            appInfo.majorShiftCode = majorShiftCode;
            appInfo.majorVersion = majorVersion;
            appInfo.minorVersion = minorVersion;
            appInfo.userCode = userCode;
            appInfo.userFlagCode = userFlagCode;
            appInfo.userShiftCode = userShiftCode;

            return appInfo;
        }
    }
}
