/*
 * Reads saved tweets from disk into TwitterStatus lists, from either an Atom XML feed or a JSON
 * file. The Atom reader takes each entry's published, title and author name, and setUserName
 * splits a "screen_name (name)" author into its two parts. The JSON reader accepts a bare array or
 * an object holding statuses or results, and reads the user either from a nested user object or
 * from flat from_user fields. Both readers return CreateDate converted with ToLocalTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Web.Script.Serialization;

namespace Quarivex.lib.twitter
{
	/// <summary>
	/// 保存したTwitterのつぶやき(検索結果のAtom XML、APIのJSON)を読み込む
	/// </summary>
	public class TwitterLib
	{
		/// <summary>
		/// Exact format tried first by parseCreatedAt before it falls back to DateTime.Parse.
		/// </summary>
		private const string created_at_format = "ddd MMM dd HH:mm:ss zzz yyyy";

		/// <summary>
		/// Atom形式(feed/entry: published, title, author/name "screen_name (名前)")
		/// </summary>
		public List<TwitterStatus> loadTwitterAtomFile(string path)
		{
			List<TwitterStatus> list = new List<TwitterStatus>();
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the file are not fetched
			// during Load.
			doc.XmlResolver = null;
			doc.Load(path);

			foreach (XmlNode entry in doc.GetElementsByTagName("entry")) {
				TwitterStatus status = new TwitterStatus();
				foreach (XmlNode node in entry.ChildNodes) {
					switch (node.LocalName) {
						case "published":
							// A timestamp with no offset is read as UTC, then converted to local
							// time.
							status.CreateDate = DateTime.Parse(node.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).ToLocalTime();
							break;
						case "title":
							status.Text = node.InnerText;
							break;
						case "author":
							foreach (XmlNode author in node.ChildNodes) {
								if (author.LocalName == "name") {
									setUserName(status, author.InnerText);
								}
							}
							break;
					}
				}
				// An entry missing any of these children is still added, with a null Text or
				// ScreenName or a default CreateDate.
				list.Add(status);
			}
			return list;
		}

		private static void setUserName(TwitterStatus status, string name)
		{
			// Example: "alice (Alice A)" gives idx 5, ScreenName "alice" and UserName Substring(7,
			// 15 - 5 - 3) = "Alice A"; idx > 0 rejects a name starting with " (", which then fills
			// both fields whole.
			int idx = name.IndexOf(" (");
			if (idx > 0 && name.EndsWith(")")) {
				status.UserInfo.ScreenName = name.Substring(0, idx);
				status.UserInfo.UserName = name.Substring(idx + 2, name.Length - idx - 3);
			} else {
				status.UserInfo.ScreenName = name;
				status.UserInfo.UserName = name;
			}
		}

		/// <summary>
		/// JSON形式(つぶやきの配列、または statuses / results を持つオブジェクト)
		/// </summary>
		public List<TwitterStatus> loadTwitterJsonFile(string path)
		{
			List<TwitterStatus> list = new List<TwitterStatus>();
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			// Lifts the serializer's default length limit so large saved files can be read.
			serializer.MaxJsonLength = int.MaxValue;
			object root = serializer.DeserializeObject(File.ReadAllText(path, Encoding.UTF8));

			// items is the array when the root is one; an object root replaces it with its
			// statuses or results array, and any other shape leaves null and throws below.
			IEnumerable items = root as object[];
			Dictionary<string, object> rootDic = root as Dictionary<string, object>;
			if (rootDic != null) {
				if (rootDic.ContainsKey("statuses")) {
					items = rootDic["statuses"] as object[];
				} else if (rootDic.ContainsKey("results")) {
					items = rootDic["results"] as object[];
				}
			}
			if (items == null) {
				throw new Exception("Twitterのファイル形式が不正です。");
			}

			foreach (object item in items) {
				// Each element must be a JSON object; any other non-null element makes this cast
				// throw.
				Dictionary<string, object> dic = (Dictionary<string, object>)item;
				TwitterStatus status = new TwitterStatus();
				status.Text = getString(dic, "text");
				// A missing created_at gives null, which parseCreatedAt passes to DateTime.Parse,
				// which throws.
				status.CreateDate = parseCreatedAt(getString(dic, "created_at"));
				Dictionary<string, object> user = dic.ContainsKey("user") ? dic["user"] as Dictionary<string, object> : null;
				if (user != null) {
					status.UserInfo.UserName = getString(user, "name");
					status.UserInfo.ScreenName = getString(user, "screen_name");
				} else {
					status.UserInfo.ScreenName = getString(dic, "from_user");
					// UserName falls back to the screen name when from_user_name is absent or
					// null.
					status.UserInfo.UserName = getString(dic, "from_user_name") ?? status.UserInfo.ScreenName;
				}
				list.Add(status);
			}
			return list;
		}

		private static string getString(Dictionary<string, object> dic, string key)
		{
			object value;
			if (dic.TryGetValue(key, out value) && value != null) {
				return value.ToString();
			}
			return null;
		}

		private static DateTime parseCreatedAt(string value)
		{
			DateTime date;
			// API: "Wed Aug 27 13:08:45 +0000 2008"、検索: "Wed, 27 Aug 2008 13:08:45 +0000"
			if (!DateTime.TryParseExact(value, created_at_format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) {
				// A string in neither form makes DateTime.Parse throw, and the exception ends the
				// whole load.
				date = DateTime.Parse(value, CultureInfo.InvariantCulture);
			}
			return date.ToLocalTime();
		}
	}
}
