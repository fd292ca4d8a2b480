/*
 * Serializable record of one NG filter entry: its kind, its text, whether that text is a regular
 * expression, a compiled Regex, and a penalty-out flag. The constructor starts every entry as an
 * id entry that is neither a regular expression nor penalty-out. clone copies every property
 * except regex, so a clone's regex is null until it is assigned again.
 */
using System;
using System.Text.RegularExpressions;

namespace DalvoDex.overlay.data {
	/// <summary>
	/// NGの情報を格納します。
	/// </summary>
	[Serializable]
	public class NGInfo {
		public const string type_id = "id";
		public const string type_comment = "comment";
		
		/// <summary>
		/// NGの種別.（"id" or "comment")
		/// </summary>
		public NGInfoType ngType { get; set; }

		/// <summary>
		/// NGの文字列
		/// </summary>
		public string text { get; set; }

        /// <summary>
        /// 正規表現かどうかのフラグ
        /// </summary>
		public bool isRegExp { get; set; }

		/// <summary>
		/// 正規表現のパターン
		/// </summary>
		public Regex regex { get; set; }

        /// <summary>
        /// 最終NG回数を超えたNGかどうかのフラグ
        /// </summary>
		public bool isPenultyOut { get; set; }

		
		public NGInfo clone() {
            NGInfo cpyNgInfo = new NGInfo();
			cpyNgInfo.ngType = this.ngType;
			cpyNgInfo.text = this.text;
			cpyNgInfo.isRegExp = this.isRegExp;
			cpyNgInfo.isPenultyOut = this.isPenultyOut;
			return cpyNgInfo;
		}

		public NGInfo() {
			ngType = NGInfoType.id;
			text = null;
			isRegExp = false;
			isPenultyOut = false;
		}
	}
}
