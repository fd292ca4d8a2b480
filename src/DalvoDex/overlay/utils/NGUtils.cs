/*
 * Decides whether an incoming item (a board post, a status update or a live comment) is hidden by
 * the NG entries of a RealiveHistory. Each item kind has a pair of methods. The list-level method
 * walks realiveHistory.ngList and stops at the first entry that hits. The per-entry method
 * compares one field with the entry, either as a regular expression or as a plain case-sensitive
 * substring. Regex entries are compiled once and cached in NGInfo.regex, so the same NGInfo
 * objects are changed and reused across calls. isNGId and isNGSet work on the list directly, for
 * id lookups and for spotting an entry that is already present.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Quarivex.lib.lib2ch;
using Quarivex.lib.twitter;
using DalvoDex.overlay.data;
using DalvoDex.overlay.NicoLiveAPI;

namespace DalvoDex.overlay.utils
{
	/// <summary>
	/// NG設定関連
	/// </summary>
	public class NGUtils
	{
		/// <summary>
		/// 2ch書き込みに対するNGスレ・レスのチェック
		/// </summary>
		public static bool ngCheck2ch(RealiveHistory realiveHistory, ArticleInfo articleInfo)
		{
			bool result = false;
			if (realiveHistory.ngList.Count > 0) {
				// The order of ngList only decides which entry is found first; the result is true
				// as soon as any entry hits.
				foreach(NGInfo ngInfo in realiveHistory.ngList)
				{
					if(ngCheck2ch(articleInfo, ngInfo))
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 2ch書き込みに対するNGのチェック
		/// </summary>
		public static bool ngCheck2ch(ArticleInfo articleInfo, NGInfo ngInfo)
		{
			bool result = false;
			// An entry with no text is skipped before its type is looked at, so an empty NG text
			// never hides a post.
			if(ngInfo.text == null || ngInfo.text.Length == 0){
				return false;
			}
			if(ngInfo.isRegExp){
				if(ngInfo.regex == null){
					// Lazy compile: the Regex is built on first use and stored on the entry, so
					// later checks against any item reuse it.
					ngInfo.regex = new Regex(ngInfo.text);
				}
				// A null field never matches, as in the substring branches below.
				switch(ngInfo.ngType){
					case NGInfoType.comment:
						// IsMatch is not anchored, so a match anywhere in the field counts unless
						// the pattern itself uses ^ or $.
						if(articleInfo.contents != null && ngInfo.regex.IsMatch(articleInfo.contents)){
							result = true;
						}
						break;
					case NGInfoType.id:
						if(articleInfo.id != null && ngInfo.regex.IsMatch(articleInfo.id)){
							result = true;
						}
						break;
					case NGInfoType.command:
						if(articleInfo.mail != null && ngInfo.regex.IsMatch(articleInfo.mail)){
							result = true;
						}
						break;
				}
			}else{
				switch(ngInfo.ngType){
					case NGInfoType.comment:
						// Plain entries match when the NG text appears anywhere in the field; for
						// example NG text "ab" hides a post whose contents are "xaby".
						if(articleInfo.contents!=null && articleInfo.contents.IndexOf(ngInfo.text) != -1){
							result = true;
						}
						break;
					case NGInfoType.id:
						if(articleInfo.id != null && articleInfo.id.IndexOf(ngInfo.text) != -1){
							result = true;
						}
						break;
					case NGInfoType.command:
						if(articleInfo.mail != null && articleInfo.mail.IndexOf(ngInfo.text) != -1){
							result = true;
						}
						break;
				}
			}
			return result;
		}

		/// <summary>
		/// tweetに対するNGのチェック
		/// </summary>
		public static bool ngCheckTwitter(RealiveHistory realiveHistory, TwitterStatus status)
		{
			bool result = false;
			if (realiveHistory.ngList.Count > 0) {
				foreach(NGInfo ngInfo in realiveHistory.ngList)
				{
					if(ngCheckTwitter(status, ngInfo))
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// tweetに対するNGのチェック
		/// </summary>
		public static bool ngCheckTwitter(TwitterStatus status, NGInfo ngInfo)
		{
			bool result = false;
			if(ngInfo.text == null || ngInfo.text.Length == 0){
				return false;
			}
			if(ngInfo.isRegExp){
				if(ngInfo.regex == null){
					ngInfo.regex = new Regex(ngInfo.text);
				}
				// There is no command case here, so command-type entries never hide a status
				// update.
				switch(ngInfo.ngType){
					case NGInfoType.comment:
						if(ngInfo.regex.IsMatch(status.Text)){
							result = true;
						}
						break;
					case NGInfoType.id:
						// An id entry hides the update if it matches either the user name or the
						// screen name.
						if(ngInfo.regex.IsMatch(status.UserInfo.UserName) || ngInfo.regex.IsMatch(status.UserInfo.ScreenName)){
							result = true;
						}
						break;
				}
			}else{
				switch(ngInfo.ngType){
					case NGInfoType.comment:
						if(status.Text.IndexOf(ngInfo.text) != -1){
							result = true;
						}
						break;
					case NGInfoType.id:
						if(status.UserInfo.UserName.IndexOf(ngInfo.text) != -1 
						   || status.UserInfo.ScreenName.IndexOf(ngInfo.text) != -1){
							result = true;
						}
						break;
				}
			}
			return result;
		}

		/// <summary>
		/// ニコニコ実況のコメントに対するNGのチェック
		/// </summary>
		public static bool ngCheckNicoJk(RealiveHistory realiveHistory, NicoLiveComment comment)
		{
			bool result = false;
			if (realiveHistory.ngList.Count > 0) {
				foreach(NGInfo ngInfo in realiveHistory.ngList)
				{
					if(ngCheckNicoJk(comment, ngInfo))
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// ニコニコ実況のコメントに対するNGのチェック
		/// </summary>
		public static bool ngCheckNicoJk(NicoLiveComment comment, NGInfo ngInfo)
		{
			bool result = false;
			if(ngInfo.text == null || ngInfo.text.Length == 0){
				return false;
			}
			if(ngInfo.isRegExp){
				if(ngInfo.regex == null){
					ngInfo.regex = new Regex(ngInfo.text);
				}
				switch(ngInfo.ngType){
					case NGInfoType.comment:
						if(ngInfo.regex.IsMatch(comment.comment)){
							result = true;
						}
						break;
					case NGInfoType.id:
						if(ngInfo.regex.IsMatch(comment.userId)){
							result = true;
						}
						break;
					case NGInfoType.command:
						if(comment.mail != null && ngInfo.regex.IsMatch(comment.mail)){
							result = true;
						}
						break;
				}
			}else{
				switch(ngInfo.ngType){
					case NGInfoType.comment:
						if(comment.comment.IndexOf(ngInfo.text) != -1){
							result = true;
						}
						break;
					case NGInfoType.id:
						if(comment.userId.IndexOf(ngInfo.text) != -1){
							result = true;
						}
						break;
					case NGInfoType.command:
						if(comment.mail != null && comment.mail.IndexOf(ngInfo.text) != -1){
							result = true;
						}
						break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Unlike the per-item checks, this looks only at id-type entries, and a plain entry must
		/// equal the whole id rather than appear inside it; for example NG text "ab" does not match
		/// id "abc" here.
		/// </summary>
		public static bool isNGId(string id , RealiveHistory realiveHistory){
			bool result = false;
			foreach(NGInfo ngInfo in realiveHistory.ngList){
				if(ngInfo.isRegExp){
					// An empty or null pattern never matches, as in the per-comment checks.
					if(ngInfo.ngType != NGInfoType.id || ngInfo.text == null || ngInfo.text.Length == 0){
						continue;
					}
					if(ngInfo.regex == null){
						ngInfo.regex = new Regex(ngInfo.text);
					}
					if(ngInfo.regex.IsMatch(id)){
						result = true;
						break;
					}
				}else{
					if(ngInfo.ngType == NGInfoType.id && ngInfo.text.Equals(id)){
						result = true;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Two entries count as the same only when type, text and the regex flag all agree, so the
		/// same text once as a regex and once as plain text counts as two entries.
		/// </summary>
		public static bool isNGSet(NGInfo ngInfo, List<NGInfo> ngList)
		{
			bool result = false;
			foreach(NGInfo ngInfo2 in ngList)
			{
				if(ngInfo.ngType == ngInfo2.ngType && ngInfo.text.Equals(ngInfo2.text) && ngInfo.isRegExp == ngInfo2.isRegExp)
				{
					result = true;
					break;
				}
			}
			return result;
		}
	}
}
