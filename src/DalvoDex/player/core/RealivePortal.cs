/*
 * Replays a recorded live session from local files. loadComment reads every file in the history
 * and converts 2ch posts, tweets or Nico live comments into nicoComment objects queued for
 * display. Entries dated before the history's start time, or rejected by the NG checks, are
 * skipped. Each kept comment has its vpos shifted before it goes into comList and beforeList, and
 * beforeList is then sorted by vpos. login, getNewComment and PostComment do no network work.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

using System.Drawing;

using System.Runtime.Serialization.Formatters.Binary;

using System.Web.Script.Serialization;

using Quarivex.lib.lib2ch;
using Quarivex.lib.twitter;
using Quarivex.lib;

using DalvoDex.overlay;
using DalvoDex.overlay.NicoLiveAPI;
using DalvoDex.overlay.data;
using DalvoDex.overlay.utils;

using DalvoDex.player.data;
using DalvoDex.player.utils;
using DalvoDex.player.message;

namespace DalvoDex.player.core
{
	/// <summary>
	/// リアライブ用ポータルエリア
	/// </summary>
	public class RealivePortal : MoviePortal
	{        
		public RealivePortal(OptionInfo optionInfo, FavoriteInfo favoriteInfo, Control parent)
			: base(optionInfo, favoriteInfo, parent)
		{
		}
		/// <summary>
		/// Always succeeds and ignores stUrl.
		/// </summary>
		public override bool login(string stUrl)
		{
			this.isLogin = true;

			return true;
		}

		/// <summary>
		/// Counts the comments kept by the current load; it is reset at the start of loadComment
		/// and stored into commentCount at the end.
		/// </summary>
		private int readCount = 0;

		public override void loadComment(CommentUrlInfo commentUrlInfo, int nCnt)
		{
			this.commentUrlInfo = commentUrlInfo;

			readCount = 0;

			// リアライブ履歴を取得
			RealiveHistory history = this.commentUrlInfo.realiveHistory;

			// リアライブ情報を取得
			RealiveInfo info = history.realiveInfo;

			TwitterLib twitter = null;

			// One colour is computed up front and applied to every loaded comment.
			Color color = DalvoDexUtils.getCommentColor(this.commentColor);

			for (int i = 0; i < history.fileList.Count; i++)
			{
				string file = history.fileList[i];

				// The switch is on the history's media, so every file in one history is parsed the
				// same way; a media value with no case adds nothing.
				switch (history.realiveInfo.liveMedia.media)
				{
					// 2ちゃんねるリアライブはローカルから取得
					case LiveMediaEnum.live2ch:
						// The dat name is the part after the last backslash; for example,
						// "C:\logs\123.dat" gives "123.dat". With no backslash, or one at index 0,
						// the whole path is kept.
						int point = file.LastIndexOf('\\');
						string dat = file;
						if (point > 0)
						{
							dat = file.Substring(point + 1);
						}
						ThreadListInfo threadListInfo = new ThreadListInfo(info.liveMedia.boardInfo, dat, "", 0);
						ThreadInfo threadInfo = new ThreadInfo(threadListInfo);
						List<ArticleInfo> list = threadInfo.loadFile(file);
						foreach (ArticleInfo article in list)
						{
							// Posts dated before startDate are skipped, so playback timing is
							// measured from that start.
							if (history.startDate > article.date) continue;
							if (NGUtils.ngCheck2ch(history, article)) continue;

							nicoComment comment = new nicoComment(article, history.startDate, this._parent, this.optionInfo);
							comment.init(color);
							this.readCount++;
							this.shiftCommentVPos(comment);

							this.comList.Add(comment);
							this.beforeList.Add(comment);

							// DoEvents keeps the window responsive during long loads, which also
							// lets other UI events run in the middle of the load.
							Application.DoEvents();
						}
						break;
					case (LiveMediaEnum.twitter):
						List<TwitterStatus> tlHashList = new List<TwitterStatus>();
						// TwitterのXMLをキャプチャしたもの、もしくはJSONを読み込んだもの
						if (twitter == null)
						{
							twitter = new TwitterLib();
						}
						// Any fileType other than xml or json leaves the list empty, so that file
						// contributes nothing.
						if ("xml".Equals(history.fileType))
						{
							tlHashList = twitter.loadTwitterAtomFile(file);
						}
						else if ("json".Equals(history.fileType))
						{
							tlHashList = twitter.loadTwitterJsonFile(file);
						}
						foreach (TwitterStatus status in tlHashList)
						{
							if (history.startDate > status.CreateDate) continue;
							if (NGUtils.ngCheckTwitter(history, status)) continue;

							// Tweets get readCount + 1 as their sequence number, which is 1 for
							// the first kept comment.
							nicoComment comment = new nicoComment(status, history.startDate, readCount + 1, this._parent, this.optionInfo);
							comment.init(color);
							this.readCount++;
							this.shiftCommentVPos(comment);

							this.comList.Add(comment);
							this.beforeList.Add(comment);

							Application.DoEvents();
						}
						break;
					case (LiveMediaEnum.liveNico):
						// ニコ生のXMLを読み込んで、コメントとして追加する
						List<NicoLiveComment> nicoLiveComments = new List<NicoLiveComment>();
						NicoLiveXml ov = new NicoLiveXml();
						nicoLiveComments = ov.load(file);
						foreach (NicoLiveComment nicoLiveComment in nicoLiveComments)
						{
							if (history.startDate > nicoLiveComment.date) continue;
							if (NGUtils.ngCheckNicoJk(history, nicoLiveComment)) continue;

							nicoComment comment = new nicoComment(nicoLiveComment, history.startDate, this._parent, this.optionInfo);
							comment.init(color);
							this.readCount++;
							this.shiftCommentVPos(comment);

							this.comList.Add(comment);
							this.beforeList.Add(comment);

							Application.DoEvents();
						}
						break;
				}
			}

			// 表示待ちリストをSortする
			beforeList.Sort(MoviePortal.comp_vpos);

			// nCnt is only recorded here; it does not limit how many comments are read.
			this.commentGetCount = nCnt;
			this.commentCount = readCount;
		}

		/// <summary>
		/// ローカルコメント読み込み
		/// </summary>
		/// <param name="commentUrlInfo">コメント情報</param>
		/// <param name="favoriteInfo">お気に入り情報</param>
		/// <param name="nCnt">コメント取得数</param>
		public override void loadLocalComment(CommentUrlInfo commentUrlInfo, FavoriteInfo favoriteInfo, int nCnt)
		{
			// favoriteInfo is not used, so a local load behaves exactly like loadComment.
			this.loadComment(commentUrlInfo, nCnt);
		}
		
		/// <summary>
		/// All replay data is loaded up front by loadComment, so there is nothing to fetch
		/// incrementally.
		/// </summary>
		public override void getNewComment(int nCnt)
		{
			// なにもしない
		}

		public override int PostComment(string mail, string comment, int vpos)
		{
			// 投稿対象がないので投稿エラーのフラグを返す
			return -97;
		}


	}
}
