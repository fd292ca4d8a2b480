/*
 * Checks one player comment against NG entries and records the outcome on the comment itself in
 * ngFlag. The combined overload checks the option-wide list first and then the favourite's own
 * list, stopping at the first hit.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DalvoDex.overlay.data;
using DalvoDex.player.core;
using DalvoDex.player.data;

namespace DalvoDex.player.utils
{
	/// <summary>
	/// NG設定関連
	/// </summary>
	public class PlayerNGUtils 
	{
		/// <summary>
		/// コメントに対するNGのチェック
		/// </summary>
		public static bool ngCheck(nicoComment comment, NGInfo ngInfo)
		{
			string checkTarget = null;
			// Only comment and id entries pick a target; any other type leaves it null, which the
			// next check turns into false.
			switch(ngInfo.ngType){
				case NGInfoType.comment:
					checkTarget = comment.comment;
					break;
				case NGInfoType.id:
					checkTarget = comment.user_id;
					break;
			}
			// ngFlag is cleared here too, so a comment that was flagged earlier is not left
			// flagged after a check that cannot apply.
			if(checkTarget == null){
				comment.ngFlag = false;
				return false;
			}
			bool result = false;
			if(ngInfo.isRegExp){
				//正規表現
				if(ngInfo.regex == null){
					ngInfo.regex = new Regex(ngInfo.text);
				}
				if(ngInfo.regex.IsMatch(checkTarget)){
					result = true;
				}else{
					result = false;
				}
			}else{
				//非正規表現
				switch(ngInfo.ngType){
					// Plain id entries have two cases: a non-blank user_id matches when the NG
					// text appears inside it, and a blank user_id matches only an entry whose NG
					// text is itself empty.
					case NGInfoType.id:
						if(checkTarget != null && checkTarget.Trim().Length > 0){
							//id文字列あり
							if(ngInfo.text != null && ngInfo.text.Length > 0){
								//ngtextあり
								if(checkTarget.IndexOf(ngInfo.text) != -1){
									//ngtext比較
									System.Console.WriteLine("ngCheck true1 id='" + checkTarget + "'");
									result = true;
								}else{
									result = false;
								}
							}else{
								result = false;
							}
						}else{
							//id文字列なし
							if(ngInfo.text == null || ngInfo.text.Length == 0){
								System.Console.WriteLine("ngCheck true2 id='" + checkTarget + "'");
								result = true;
							}else{
								System.Console.WriteLine("ngCheck false2 id='" + checkTarget + "'");
								result = false;
							}
						}
						break;
					case NGInfoType.comment:
						if(checkTarget.IndexOf(ngInfo.text) != -1){
							result = true;
						}else{
							result = false;
						}
						break;
				}
			}
			comment.ngFlag = result;
			return result;
		}

		/// <summary>
		/// コメントに対するNGのチェック(fav+optionInfo)
		/// </summary>
		public static bool ngCheck(FavoriteInfo favoriteInfo, OptionInfo optionInfo, nicoComment comment)
		{
			bool result = false;
			foreach(NGInfo ngInfo in optionInfo.ngList.itemlist){
				// Each call overwrites comment.ngFlag, and the loop stops at the first true, so
				// the flag left on the comment always equals the returned result.
				result = ngCheck(comment, ngInfo);
				if(result){
					break;
				}
			}
			if(!result){
				foreach(NGInfo ngInfo in favoriteInfo.ngList.itemlist){
					result = ngCheck(comment, ngInfo);
					if(result){
						break;
					}
				}
			}
			return result;
		}

	}
}
