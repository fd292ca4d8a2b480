/*
 * Checks shareware licence codes and trial periods. shareCodeAnalyze decodes a code through
 * CodeLogic and rejects codes for another application or with a major version below 5. The
 * isShareLevel5 and isShareLevel6 helpers pass a required major version to isShareLevel, which
 * falls back to isTrial when no analysed code exists or the code is too old. isTrial compares the
 * trial date with the current time and with a start date.
 */
using System;
using System.Windows.Forms;
using evrolin.shareware;
using evrolin.shareware.data;
using DalvoDex.player.data;

namespace DalvoDex.player.utils
{
	/// <summary>
	/// シェアウェアコード関連
	/// </summary>
	public class ShareCodeUtils 
	{
		public const int allowAppId = 1;
		public const int minMajorVersion = 5;
		public const int currentMajorVersion = 6;
		public const int trialLimitDay = 14;

		public static AnalyzeInfo shareCodeAnalyze(string shareCode)
		{
			CodeLogic codeLogic = new CodeLogic();
			AnalyzeInfo analyzeInfo = codeLogic.codeAnalyze(shareCode);
			// Both failures throw the same message, so a caller cannot tell a wrong application
			// from a version that is too old.
			if(analyzeInfo.appId != allowAppId){
				throw new Exception("不正なシェアウェアコードです。");
			}
			if(analyzeInfo.majorVersion < minMajorVersion){
				throw new Exception("不正なシェアウェアコードです。");
			}
			return analyzeInfo;
		}
		
		/* VER5用	 */
		public static bool isShareLevel5(OptionInfo optionInfo)
		{
			if(optionInfo.shareCodeAnalyze == null){
				if(isTrial(optionInfo.trialDate, optionInfo.orderStartDate)){
					return true;
				}
				return false;
			}
			return isShareLevel(optionInfo.shareCodeAnalyze, 5, optionInfo.trialDate, optionInfo.orderStartDate);
		}
		public static bool isShareLevel5(OptionInfo optionInfo, DateTime orderStartDate)
		{
			if(optionInfo.shareCodeAnalyze == null){
				if(isTrial(optionInfo.trialDate, optionInfo.orderStartDate)){
					return true;
				}
				return false;
			}
			// When no code is stored, the trial check still uses optionInfo.orderStartDate; the
			// orderStartDate argument is used only when an analysed code exists.
			return isShareLevel(optionInfo.shareCodeAnalyze, 5, optionInfo.trialDate, orderStartDate);
		}
		public static bool isShareLevel5(AnalyzeInfo analyzeinfo, DateTime trialDate, DateTime startDate)
		{
			return isShareLevel(analyzeinfo, 5, trialDate, startDate);
		}

		/* VER6用	 */
		public static bool isShareLevel6(OptionInfo optionInfo)
		{
			if(optionInfo.shareCodeAnalyze == null){
				if(isTrial(optionInfo.trialDate, optionInfo.orderStartDate)){
					return true;
				}
				return false;
			}
			return isShareLevel(optionInfo.shareCodeAnalyze, 6, optionInfo.trialDate, optionInfo.orderStartDate);
		}
		public static bool isShareLevel6(OptionInfo optionInfo, DateTime orderStartDate)
		{
			if(optionInfo.shareCodeAnalyze == null){
				if(isTrial(optionInfo.trialDate, optionInfo.orderStartDate)){
					return true;
				}
				return false;
			}
			return isShareLevel(optionInfo.shareCodeAnalyze, 6, optionInfo.trialDate, orderStartDate);
		}
		public static bool isShareLevel6(AnalyzeInfo analyzeinfo, DateTime trialDate, DateTime startDate)
		{
			return isShareLevel(analyzeinfo, 6, trialDate, startDate);
		}

		/* VERx用	 */
		public static bool isShareLevel(AnalyzeInfo analyzeinfo, int majorVersion, DateTime trialDate, DateTime startDate)
		{
			if(analyzeinfo == null){
				if(isTrial(trialDate, startDate)){
					return true;
				}
				return false;
			}
			// A code for another application returns false before the trial is considered, so it
			// also ends a trial that would otherwise still pass.
			if(analyzeinfo.appId != allowAppId){
				return false;
			}
			// A higher major version also qualifies, so a version 6 code passes the level 5 check;
			// a version 5 code asked for level 6 falls through to the trial check.
			if(analyzeinfo.majorVersion >= majorVersion){
				return true;
			}
			if(isTrial(trialDate, startDate)){
				return true;
			}
			return false;
		}

		/// <summary>
		/// トライアルか
		/// </summary>
		public static bool isTrial(DateTime trialDate, DateTime startDate)
		{
			// True while the trial date has not yet passed, or when the trial date is at or after
			// startDate; exact equality counts as true in both cases.
			if((trialDate - DateTime.Now).TotalMilliseconds >= 0){
				return true;
			}
			if((trialDate - startDate).TotalMilliseconds >= 0){
				return true;
			}
			return false;
		}
	}
}
