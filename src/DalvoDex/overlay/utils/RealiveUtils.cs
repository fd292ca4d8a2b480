/*
 * Judges a history entry broken in priority order. A load error or missing realiveInfo counts as
 * broken first. An unloaded entry that has a history file name passes without any disk check.
 * Otherwise any path in fileList that does not exist fails, and an empty fileList passes.
 */
using System;
using System.IO;

using DalvoDex.overlay.data;

namespace DalvoDex.overlay.utils
{
	/// <summary>
	/// 実況履歴関連
	/// </summary>
	public class RealiveUtils
	{
		/// <summary>
		/// 壊れた実況履歴か(読み込みエラー、実況情報なし、保存ファイルの欠落)。
		/// 一覧(version 4)から読んだだけでまだ読み込んでいない履歴は壊れていない扱い。
		/// </summary>
		public static bool isErrorRealive(RealiveHistory history)
		{
			if (history.isLoadError || history.realiveInfo == null) {
				return true;
			}
			if (!history.isLoad && history.historyFileName != null) {
				return false;
			}
			foreach (string file in history.fileList) {
				if (!File.Exists(file)) {
					return true;
				}
			}
			return false;
		}
	}
}
