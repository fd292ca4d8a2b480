/*
 * Helpers for the comment source list and for HTML text. isUrlDuplicate looks through the ListView
 * for two items that point to the same source. htmlSanitise and htmlUnsanitise convert the HTML
 * special characters to and from their entity forms.
 */
using System;
using System.Text;
using System.Windows.Forms;
using DalvoDex.player.data;

namespace DalvoDex.player.utils
{
	/// <summary>
	/// URL関連
	/// </summary>
	public class UrlUtils
	{
		/// <summary>
		/// 重複削除
		/// </summary>
		public static bool isUrlDuplicate(ListView listView)
		{
			bool result = false;
			//重複調べる
			for(int i=0; i<listView.Items.Count; i++){
				ListViewItem item1 = listView.Items[i];
				// Every item's Tag must be a CommentUrlInfo, or the cast throws. Each pair is
				// compared once, because j starts after i.
				CommentUrlInfo urlInfo1 = (CommentUrlInfo)item1.Tag;
				for(int j=i+1; j<listView.Items.Count; j++){
					ListViewItem item2 = listView.Items[j];
					CommentUrlInfo urlInfo2 = (CommentUrlInfo)item2.Tag;
					// Items are compared only with items of the same media type, each type by its
					// own key: the URL, the history id or the file path. Items of different types
					// never count as duplicates.
					if(urlInfo1.commentMediaType == CommentMediaType.commentUrl && urlInfo2.commentMediaType == CommentMediaType.commentUrl){
						if(urlInfo1.commentUrl.Equals(urlInfo2.commentUrl)){
							result = true;
							break;
						}
					}else if(urlInfo1.commentMediaType == CommentMediaType.realiveHistory && urlInfo2.commentMediaType == CommentMediaType.realiveHistory){
						if(urlInfo1.realiveHistory.historyId.Equals(urlInfo2.realiveHistory.historyId)){
							result = true;
							break;
						}
					}else if(urlInfo1.commentMediaType == CommentMediaType.localFile && urlInfo2.commentMediaType == CommentMediaType.localFile){
						if(urlInfo1.commentFilePath.Equals(urlInfo2.commentFilePath)){
							result = true;
							break;
						}
					}
				}
				if(result){
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// HTML Sanitise処理
		/// </summary>
		public static string htmlSanitise(string str)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(str);
			// '&' is replaced first so the entities added by the later replacements are not
			// escaped again; for example "<" ends as "&lt;" and not "&amp;lt;".
			sb.Replace("&", "&amp;");
			sb.Replace(@"""", "&quot;");
			sb.Replace(@"<", "&lt;");
			sb.Replace(@">", "&gt;");
			return sb.ToString();
		}

		/// <summary>
		/// HTML Unsanitise処理
		/// </summary>
		public static string htmlUnsanitise(string str)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(str);
			// This also maps &#39; and &nbsp;, which htmlSanitise never produces, so text escaped
			// elsewhere is decoded too.
			sb.Replace("&quot;", "\"");
			sb.Replace("&lt;", "<");
			sb.Replace("&gt;", ">");
			sb.Replace("&#39;", "'");
			sb.Replace("&nbsp;", " ");
			// Ampersand is restored last so "&amp;lt;" becomes "&lt;" and not "<".
			sb.Replace("&amp;", "&");
			return sb.ToString();
		}
	}
}
