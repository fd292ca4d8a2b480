using System;

namespace Quarivex.lib.twitter
{
	/// <summary>
	/// つぶやき1件
	/// </summary>
	[Serializable]
	public class TwitterStatus
	{
		public string Text { get; set; }
		/// <summary> 投稿日時(ローカル時刻) </summary>
		public DateTime CreateDate { get; set; }
		public TwitterUserInfo UserInfo { get; set; }

		public TwitterStatus()
		{
			UserInfo = new TwitterUserInfo();
		}
	}

	/// <summary>
	/// つぶやいたユーザ
	/// </summary>
	[Serializable]
	public class TwitterUserInfo
	{
		/// <summary> 表示名 </summary>
		public string UserName { get; set; }
		/// <summary> @の後ろのID </summary>
		public string ScreenName { get; set; }
	}
}
