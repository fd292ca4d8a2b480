using System;

namespace evrolin.shareware.data
{
    /// <summary>
    /// CodeLogic reads none of these members.
    /// </summary>
    public class UserInfo
    {
        public int userId { get; set;}
        public string userName { get; set;}
        public string mailAddress { get; set; }
        public string os { get; set; }
        public string description { get; set; }
        public DateTime createDate { get; set; }
    }
}
