/*
 * Holds one comment for the player and builds it from one of four sources: a niconico chat XML
 * element, a 2ch post, a tweet, or a niconico live comment. The XML constructor reads vpos
 * straight from its attribute, while the other three derive it from the post time minus the start
 * time, in hundredths of a second. Every public constructor chains to the private one, which sets
 * the default size and position and clears ngFlag. init must then be called with a default colour
 * to set color and apply the colour, size and position commands found in mail.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Quarivex.lib.lib2ch;
using Quarivex.lib.twitter;
using DalvoDex.overlay.NicoLiveAPI;
using DalvoDex.player.data;
using DalvoDex.player.utils;

namespace DalvoDex.player.core
{
	/// <summary>
	/// プレーヤーで表示するコメント1件
	/// </summary>
	public class nicoComment
	{
		public int no;
		/// <summary> 表示位置(1/100秒) </summary>
		public int vpos;
		public string user_id;
		public string mail;
		public string comment;
		/// <summary>
		/// Set by the NG and penalty-out checks after loading; the private constructor starts it
		/// false.
		/// </summary>
		public bool ngFlag;

		/// <summary> 表示色(init後) </summary>
		public Color color;
		/// <summary> 文字サイズ(big/medium/small) </summary>
		public string size;
		/// <summary> 表示位置(ue/naka/shita) </summary>
		public string position;

		protected Control _parent;
		protected OptionInfo optionInfo;

		private nicoComment(Control parent, OptionInfo optionInfo)
		{
			this._parent = parent;
			this.optionInfo = optionInfo;
			this.ngFlag = false;
			this.size = "medium";
			this.position = "naka";
		}

		/// <summary>
		/// ニコニコのchat要素から
		/// </summary>
		public nicoComment(XmlNode chatNode, Control parent, OptionInfo optionInfo)
			: this(parent, optionInfo)
		{
			// A missing or non-numeric no or vpos attribute becomes 0, and an absent mail or
			// user_id stays null.
			this.no = getIntAttribute(chatNode, "no");
			this.vpos = getIntAttribute(chatNode, "vpos");
			this.mail = getAttribute(chatNode, "mail");
			this.user_id = getAttribute(chatNode, "user_id");
			this.comment = chatNode.InnerText;
		}

		/// <summary>
		/// 2chの書き込みから(実況開始からの経過時間をvposにする)
		/// </summary>
		public nicoComment(ArticleInfo article, DateTime startDate, Control parent, OptionInfo optionInfo)
			: this(parent, optionInfo)
		{
			this.no = article.no;
			this.vpos = getVPos(article.date, startDate);
			this.mail = article.mail;
			this.user_id = article.id;
			this.comment = article.contents;
		}

		/// <summary>
		/// Twitterのつぶやきから
		/// </summary>
		public nicoComment(TwitterStatus status, DateTime startDate, int no, Control parent, OptionInfo optionInfo)
			: this(parent, optionInfo)
		{
			this.no = no;
			this.vpos = getVPos(status.CreateDate, startDate);
			// Tweets carry no commands, so mail is empty rather than null, and init then splits it
			// into no commands.
			this.mail = "";
			this.user_id = status.UserInfo.ScreenName;
			this.comment = status.Text;
		}

		/// <summary>
		/// ニコニコ実況(生放送)のコメントから
		/// </summary>
		public nicoComment(NicoLiveComment liveComment, DateTime startDate, Control parent, OptionInfo optionInfo)
			: this(parent, optionInfo)
		{
			this.no = liveComment.no;
			this.vpos = getVPos(liveComment.date, startDate);
			this.mail = liveComment.mail;
			this.user_id = liveComment.userId;
			this.comment = liveComment.comment;
		}

		/// <summary>
		/// 既定の色を設定し、mailのコマンド(色・サイズ・位置)を反映する
		/// </summary>
		public void init(Color defaultColor)
		{
			// color is set before the null check so that a null mail, or a mail with no colour
			// command, keeps the default.
			this.color = defaultColor;
			if (this.mail == null) {
				return;
			}
			// Commands may be separated by ASCII or full-width spaces, and runs of spaces give no
			// empty entries; when two commands of one kind appear, the later one wins.
			foreach (string command in this.mail.Split(new char[] { ' ', '\u3000' }, StringSplitOptions.RemoveEmptyEntries)) {
				if (DalvoDexUtils.checkColor(command)) {
					this.color = DalvoDexUtils.getCommentColor(command);
				} else if (command.StartsWith("#")) {
					// A "#" value that colorFromStr rejects with an exception is ignored, leaving
					// the colour chosen so far.
					try {
						this.color = DalvoDexUtils.colorFromStr(command);
					} catch { }
				} else if (command == "big" || command == "medium" || command == "small") {
					this.size = command;
				} else if (command == "ue" || command == "naka" || command == "shita") {
					this.position = command;
				}
			}
		}

		private static int getVPos(DateTime date, DateTime startDate)
		{
			// Example: a post 83.5 seconds after startDate gives 83500 ms / 10 = 8350; a post
			// before startDate gives a negative vpos, and the cast truncates toward zero.
			return (int)((date - startDate).TotalMilliseconds / 10);
		}

		private static string getAttribute(XmlNode node, string name)
		{
			XmlAttribute attr = node.Attributes[name];
			return attr == null ? null : attr.Value;
		}

		private static int getIntAttribute(XmlNode node, string name)
		{
			int value = 0;
			string s = getAttribute(node, name);
			if (s != null) {
				int.TryParse(s, out value);
			}
			return value;
		}
	}
}
