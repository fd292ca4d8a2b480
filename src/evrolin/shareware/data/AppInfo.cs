using System;

namespace evrolin.shareware.data
{
    /// <summary>
    /// codePublish reads only appId, majorVersion and minorVersion from this record.
    /// </summary>
    public class AppInfo
    {
        public int appId { get; set;}
        public string appName { get; set;}
        public int majorVersion { get; set;}
        public int minorVersion { get; set; }
        public DateTime createDate { get; set; }
    }
}
