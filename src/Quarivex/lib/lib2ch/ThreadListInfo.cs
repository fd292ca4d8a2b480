/*
 * One row of a board's thread list: the dat file name, title and post count, plus a creation date
 * read from the dat name. The name without ".dat" is taken as seconds since 1970, and ToLocalTime
 * treats the Unspecified result as UTC when converting it to local time. A name that is not a
 * number leaves createDate at DateTime's default value.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Quarivex.lib.log;

namespace Quarivex.lib.lib2ch {
	/// <summary>
	/// 2ちゃんねるのスレ一覧の情報
	/// </summary>
	public class ThreadListInfo {
    	private static DateTime UNIX_EPOCH = new DateTime(1970,1,1,0,0,0,0);

    	public ThreadListInfo(Board2chInfo boardInfo, String datFile, String threadTitle, int count) {
	        this.boardInfo = boardInfo;
	        this.datFile = datFile;
	        this.threadTitle = threadTitle;
	        this.count = count;
	        try { 
		        if (datFile != null) { 
		          String str = datFile.Replace(".dat", ""); 
				  long time = long.Parse(str); 
				  DateTime dt = UNIX_EPOCH.AddSeconds(time); 
							  
				  //LocalTimeに変換 
				  this.createDate = dt.ToLocalTime(); 
		        } 
		    } catch { 
		    } 
		}
		
	    public Board2chInfo boardInfo {get; set;}
	    public String datFile {get; set;}
	    public String threadTitle {get; set;}
	    /// <summary>
	    /// スレッド内の件数
	    /// </summary>
	    public int count {get; set;}
	    /// <summary>
	    /// スレッド作成日
	    /// </summary>
	    public DateTime createDate { get; set; }
	    /// <summary>
	    /// 掲示板の種類
	    /// </summary>
        public Board2chType boardType { get; set; }

	    public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.Append(this.threadTitle);
			sb.Append("(").Append(this.count).Append(")");
			return sb.ToString();
		}
    }
}
