namespace evrolin.shareware.data
{
    /// <summary>
    /// codePublish reads appInfo and userCode; it does not use userInfo or shareCode.
    /// </summary>
    public class CodeInfo
    {
        public AppInfo appInfo { get; set; }
        public UserInfo userInfo { get; set; }
        public string shareCode { get; set; }
        public int userCode { get; set; }
    }
}
