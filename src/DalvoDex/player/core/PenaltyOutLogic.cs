/*
 * Decides whether a comment should be penalized and, when a user crosses a configured threshold,
 * adds that user's ID to the favorite's NG list. checkCommentNGCheck keeps per-user buckets in
 * countFilterList and commandFilterList. It appends each qualifying comment to its bucket. When a
 * bucket reaches its limit, it records an NG entry, bumps ngCount and drops the bucket so counting
 * starts over. isNGId is the lookup both paths use, searching the option NG list before the
 * favorite NG list. Users with a null or blank ID all share one bucket keyed by the empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using DalvoDex.player.data;
using DalvoDex.overlay.data;

namespace DalvoDex.player.core
{
	/// <summary>
	/// コメントペナルティロジッククラス
	/// </summary>
	public class PenaltyOutLogic
	{
		public OptionInfo optionInfo { get; set; }	// オプション情報

		public FavoriteInfo favoriteInfo { get; set; }	// お気に入り情報

		public List<PenaltyCountInfo> countFilterList { get; set; }		// コメント回数フィルタリスト

		public List<PenaltyCommandInfo> commandFilterList { get; set; }		// コメントコマンドフィルタリスト

		/// <summary>
		/// Only ever incremented in this class, once for each NG entry added by either filter.
		/// </summary>
		public int ngCount { get; set; }			// NG追加数

		public PenaltyOutLogic(FavoriteInfo favoriteInfo, OptionInfo optionInfo)
		{
			this.favoriteInfo = favoriteInfo;
			this.optionInfo = optionInfo;
			countFilterList = new List<PenaltyCountInfo>();
			commandFilterList = new List<PenaltyCommandInfo>();
			ngCount = 0;
		}

		/// <summary>
		/// ペナルティ判定
		/// </summary>
		/// <param name="commentInfo">判定対象のコメント情報</param>
		/// <returns>ペナルティ発動フラグ</returns>
		public bool checkCommentNGCheck(nicoComment commentInfo)
		{
			// Ends up holding the last configured command filter whose command appears in the
			// comment's mail, or null if none does.
			PenaltyOut jump = null;
			bool ret = false;

			// 既にNG判定されていればペナルティ対象
			if (this.isNGId(commentInfo.user_id)) return true;

			// 回数フィルタ判定
			if (this.optionInfo.penaltyOutOption.isCountFilter && commentInfo.ngFlag == true)
			{
				// フィルタリストから該当idがあるか判定（ユーザ識別ありは識別ID、なしは空文字）
				PenaltyCountInfo filter = null;
				// Anonymous comments (null or blank user_id) match only the shared bucket whose id
				// is empty; other comments match a bucket by exact ID.
				foreach (PenaltyCountInfo temp in this.countFilterList)
				{
					if(commentInfo.user_id!=null && commentInfo.user_id.Trim().Length>0) {
						if (temp.id.Equals(commentInfo.user_id)) { filter = temp; break; }
					} else {
						System.Console.WriteLine("no account id='"+commentInfo.user_id+"'");
						if(temp.id.Length==0) { filter = temp; break; }
					}
				}

				// フィルタが無ければリストに生成
				if (filter == null)
				{
					filter = new PenaltyCountInfo();
					if (commentInfo.user_id != null && commentInfo.user_id.Trim().Length > 0) {
						filter.id = commentInfo.user_id;
					} else {
						filter.id = "";
					}
					System.Console.WriteLine("create countfilter id='" + filter.id + "'");
					// The bucket keeps a reference to the count filter setting, but the threshold
					// check below reads limitCount from the option directly.
					filter.penaltyOut = this.optionInfo.penaltyOutOption.countFilter;
					this.countFilterList.Add(filter);
				}

				// フィルタにコメント追加
				filter.commentList.Add(commentInfo);

				// リストで指定数以上か判定
				if (filter.commentList.Count >= this.optionInfo.penaltyOutOption.countFilter.limitCount)
				{
					// 追放済みかの判定（IDなしの場合は空文字で判定する）
					bool isAppend = false;
					// Example: with limitCount 3, the third flagged comment from user "abc"
					// reaches here; if "abc" is not already NG, an id-type entry with text "abc"
					// is added. Anonymous users are checked against the shared empty ID instead.
					if (commentInfo.user_id != null && commentInfo.user_id.Trim().Length > 0) {
						isAppend = this.isNGId(commentInfo.user_id);
					} else {
						isAppend = this.isNGId("");
					}

					if (!isAppend)
					{
						// 追放情報を作成して追加
						NGInfo ng = new NGInfo();
						ng.isPenultyOut = true;
						ng.ngType = NGInfoType.id;
						// filter.id is the empty string for anonymous users, so one entry covers
						// every comment without an ID.
						ng.text = filter.id;
						this.favoriteInfo.ngList.add(ng);
						this.ngCount += 1;
					}

					// フィルタ消去
					this.countFilterList.Remove(filter);

					// ret tells the command filter below that this comment has already been
					// penalized.
					ret = true;
				}
			}

			// コマンドフィルタ判定
			if (this.optionInfo.penaltyOutOption.isCommandFilter && commentInfo.mail != null)
			{
				// 判定対象のフィルタコマンドを列挙
				foreach (PenaltyOut info in this.optionInfo.penaltyOutOption.commandFilterList)
				{
					// There is no break, so when several commands appear in the mail, the last
					// matching entry in the option list wins.
					PenaltyOutType type = info.type;
					if (type == PenaltyOutType.commandfilter && commentInfo.mail != null && commentInfo.mail.Contains(info.command))
					{
						jump = info;
					}
				}

				if (jump != null)
				{
					// 該当コマンドがあれば、対象リストに追加する

					// フィルタリストから該当idがあるか判定（ユーザ識別ありは識別ID、なしは空文字）
					PenaltyCommandInfo filter = null;
					// A bucket matches only when both its ID and its own command fit this comment,
					// so one user can have a separate bucket for each command.
					foreach (PenaltyCommandInfo temp in this.commandFilterList)
					{
						string id = commentInfo.user_id;
						if (commentInfo.user_id == null || commentInfo.user_id.Trim().Length == 0)
						{
							id = "";
							System.Console.WriteLine("no account id='" + commentInfo.user_id + "'");
						}
						if (temp.id.Equals(id) && commentInfo.mail != null && commentInfo.mail.Contains(temp.command)) { filter = temp; break; }
					}

					// When the count filter already fired on this comment, the command bucket is
					// discarded instead of counted, so the same comment does not also advance the
					// command count.
					if (ret)
					{
						// ネガコメ化済みならば、フィルタが出来ていれば消す
						if (filter != null)
						{
							this.commandFilterList.Remove(filter);
						}
					}
					else
					{
						// ネガコメ化がされるまでカウントする。

						// フィルタが無ければリストに生成
						if (filter == null)
						{
							filter = new PenaltyCommandInfo();
							if (commentInfo.user_id != null && commentInfo.user_id.Trim().Length > 0) {
								filter.id = commentInfo.user_id;
							} else {
								filter.id = "";
							}
							System.Console.WriteLine("create commandfilter id='" + filter.id + "'");
							filter.command = jump.command;
							filter.penaltyOut = jump;
							this.commandFilterList.Add(filter);
						}

						// フィルタにコメント追加
						filter.commentList.Add(commentInfo);

						// リストで指定数以上か判定
						if (filter.commentList.Count >= jump.limitCount)
						{
							// 追放済みかの判定（IDなしの場合は空文字で判定する）
							bool isAppend = false;
							// This is the same NG registration as the count filter, but the
							// threshold comes from the matched command's limitCount.
							if (commentInfo.user_id != null && commentInfo.user_id.Trim().Length > 0) {
								isAppend = this.isNGId(commentInfo.user_id);
							} else {
								isAppend = this.isNGId("");
							}

							if (!isAppend)
							{
								// 追放情報を作成して追加
								NGInfo ng = new NGInfo();
								ng.isPenultyOut = true;
								ng.ngType = NGInfoType.id;
								ng.text = filter.id;
								this.favoriteInfo.ngList.add(ng);
								this.ngCount += 1;
							}

							// フィルタ消去
							this.commandFilterList.Remove(filter);

							// ネガコメ化
							commentInfo.ngFlag = true;

							// ngFlag was set just above, so this comment now also meets the count
							// filter's entry condition.
							ret = true;
						}
					}
				}
			}

			return ret;
		}


		/// <summary>
		/// IDがNG対象か判定
		/// </summary>
		/// <param name="id">ユーザID</param>
		/// <returns>true:NG対象 false:NG対象外</returns>
		public bool isNGId(string id)
		{
			// Only id-type entries are examined; the first match, in the option list and then the
			// favorite list, returns true.
			bool ret = false;

			// オプションのNG情報を調べる
			foreach (NGInfo ng in this.optionInfo.ngList.itemlist)
			{
				if (ng.ngType == NGInfoType.id)
				{
					if (ng.isRegExp)
					{
						// The Regex is built on first use and cached on the entry, so later checks
						// reuse it without reparsing ng.text.
						if (ng.regex == null) { ng.regex = new System.Text.RegularExpressions.Regex(ng.text); }
						// A null id never matches a regex entry, and for plain entries
						// text.Equals(null) is false, so a null id is never NG.
						if (id == null || !ng.regex.IsMatch(id)) continue;
						ret = true;
						break;
					}
					else
					{
						if (!ng.text.Equals(id)) continue;
						ret = true;
						break;
					}
				}
			}

			// お気に入りのNG情報を調べる
			if (!ret)
			{
				foreach (NGInfo ng in this.favoriteInfo.ngList.itemlist)
				{
					if (ng.ngType == NGInfoType.id)
					{
						if (ng.isRegExp)
						{
							if (ng.regex == null) { ng.regex = new System.Text.RegularExpressions.Regex(ng.text); }
							if (id == null || !ng.regex.IsMatch(id)) continue;
							ret = true;
							break;
						}
						else
						{
							if (!ng.text.Equals(id)) continue;
							ret = true;
							break;
						}
					}
				}
			}
			return ret;
		}
	}

	/// <summary>
	/// コメント回数フィルタ情報
	/// </summary>
	public class PenaltyCountInfo
	{
		/// <summary>
		/// The empty string groups every comment that has no user ID into one bucket.
		/// </summary>
		public string id { get; set; }		// userID

		public List<nicoComment> commentList { get; set; }		// コメント情報リスト

		public PenaltyOut penaltyOut { get; set; }	// 回数フィルタ情報

		public PenaltyCountInfo()
		{
			// The list is created here so callers can append without a null check.
			commentList = new List<nicoComment>();
		}
	}

	/// <summary>
	/// コメントコマンドフィルタ情報
	/// </summary>
	public class PenaltyCommandInfo
	{
		public string id { get; set; }		// userID

		/// <summary>
		/// Together with id, this keeps one user's buckets apart per command.
		/// </summary>
		public string command { get; set; }		// コマンド

		public PenaltyOut penaltyOut { get; set; }	// コメントコマンドフィルタ情報

		public List<nicoComment> commentList { get; set; }		// コメント情報リスト

		public PenaltyCommandInfo()
		{
			commentList = new List<nicoComment>();
		}
	}
}
