/*
 * Shared helpers for the player. They resolve the program and per-user data folders, convert
 * integers to and from digit strings in a chosen base, map comment colour names and #hex values to
 * Color, parse compact timestamps and check whether a video address starts with one of the
 * supported site prefixes. initialize must run first, because the path getters read the static
 * fields it fills. colorFromStr builds its Color through NToInt, which goes through NToByte and
 * getChar.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Diagnostics;

using DalvoDex.player.data;

namespace DalvoDex.player.utils
{
	/// <summary>
	/// 共通アプリケーションロジック。<p>
	/// </summary>
	public class DalvoDexUtils
	{
		/// <summary>
		/// Both stay null until initialize runs; getStartupPath and getTCPlayerPath return null
		/// before then.
		/// </summary>
		private static String execPath = null;
		private static String playerPath = null;
		//正規表現カラー
		private const String regEx_colorPattern = @"#(?<colorValue>[a-f_A-F_0-9]{3,6})";
		/// <summary>
		/// Captures 3 to 6 characters after '#' into the group colorValue; the character class also
		/// lets '_' through.
		/// </summary>
		public static Regex regExColor = new Regex(@"#(?<colorValue>[a-f_A-F_0-9]{3,6})");
		//カラーリスト
		public static String[] colorArray = new String[]{ "white", "red", "pink", "orange", "yellow", "green", "cyan", "blue", "purple", "black" };

		//定数
		public const String nicovideo_uri = @"http://www.nicovideo.jp";
		public const String nicodvd_uri = @"http://dvd.nicovideo.jp";
		public const String saymove_uri = @"http://say-move.org/";
		public const String momovideo_uri = @"http://momovideo.net/";
		public const String himawari_uri = @"http://himado.in/";
		
		//アマゾンのリンク
		private const String amazonUrl = @"http://www.amazon.co.jp/?_encoding=UTF8&camp=247&creative=1211&linkCode=ur2&tag=YOUR_ASSOCIATE_TAG";

		//PLAYERENGINEファイル名
		private const String PLAYER_ENGINE = @"TCMediaPlayer.exe";

		//アプリケーションデータ下の名称
		private const String DEFAULT_FAVORITE_PATH = @"favorite";
		private const String DEFAULT_GROUP_PATH = @"group";
		
		//ファイルフィルタ
		public static string fileFilter = "メディアファイル|*.wmv;*.wma;*.asf;*.mp3;*.avi;*.flv;*.swf;*.mp4;*.mkv;*.ogg|すべてのファイル(*.*)|*.*";

		//画像ファイルフィルタ
		public static string graphImageFileFilter = "GIFファイル|*.gif|JPEGファイル|*.jpg|PNGファイル|*.png|ビットマップファイル|*.bmp|TIFFファイル|*.tiff";
		
		public const int MAX_PATH = 260;
		/// <summary>
		/// Both limits work out to 260 - 30 = 230.
		/// </summary>
		public const int MAX_FAVORITE_PATH = MAX_PATH - 30;
		public const int MAX_GROUP_PATH = MAX_PATH - 30;
		
		/// <summary>
		///  プライベートコンストラクタ
		/// </summary>
		private DalvoDexUtils() {
		}
		
		/// <summary>
		/// Takes the program folder from the running executable, then builds the per-user data
		/// folder under the roaming application data folder and creates it if it is missing.
		/// </summary>
		public static void initialize(){
			execPath = Application.StartupPath;
			string stAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
			playerPath = stAppData + @"\DalvoDex\DalvoDex Player";
			if (!Directory.Exists(playerPath)){
				Directory.CreateDirectory(playerPath);
			}
		}
		
		public static string getTCPlayerPath(){
			return playerPath;
		}
		
		public static string getStartupPath(){
			return execPath;
		}
		
		public static string getMediaPlayerPath(){
			// Path.Combine: the started process takes its folder from this path, so it must use the
			// platform's separator.
			string path = Path.Combine(execPath, PLAYER_ENGINE);
			return path;
		}
		
		//デフォルトお気に入り保存用フォルダパス取得
		public static string getDefaultFavoritePath(){
			// Joined with a literal backslash, so the result is a Windows-style path under
			// playerPath.
			return playerPath + @"\" + DEFAULT_FAVORITE_PATH;
		}
		//お気に入り保存用フォルダパス取得(オプションになければデフォルト)
		public static string getFavoritePath(OptionInfo optionInfo){
			// Only null falls back to the default; an empty favoritePath is returned as it is.
			return optionInfo.favoritePath != null ? optionInfo.favoritePath : getDefaultFavoritePath();
		}
		//デフォルトグループファイル保存用フォルダパス取得
		public static string getDefaultGroupPath(){
			return playerPath + @"\" + DEFAULT_GROUP_PATH;
		}
		
		/// <summary>
		/// 2進文字列に変換
		/// </summary>
		/// <param name="a">整数</param>
		/// <param name="sp">区切り</param>
		/// <param name="keta">固定桁数</param>
		public static String IntToN(int a, int sp, int keta) {
			// Padding only adds zeros at the left and never shortens the string; for example
			// IntToN(5, 2, 8) gets "101" and pads it to "00000101".
			String s = ByteToN(BitConverter.GetBytes(a), sp);
			while (s.Length < keta) {
				s = "0" + s;
			}
			return s;
		}
		
		/// <summary>
		/// 2進文字列に変換
		/// </summary>
		/// <param name="a">整数</param>
		/// <param name="sp">区切り</param>
		public static String IntToN(int a, int sp) {
			return ByteToN(BitConverter.GetBytes(a), sp);
		}

		/// <summary>
		/// バイト配列からN進数に変更
		/// </summary>
		/// <param name="b">バイト配列</param>
		/// <param name="sp">分割数</param>
		/// <returns></returns>
		public static String ByteToN(byte[] b, int sp){
			
			// The first four bytes are read as an unsigned value, so a negative int is written as
			// its 32-bit pattern; for example -1 in base 2 gives thirty-two '1' digits.
			long a = BitConverter.ToUInt32(b, 0);
			
			long x = a;
			
			char[] c = getChar(sp);
			
			String ss = String.Empty;
			
			long y = 0;
			
			// Repeated division builds the digits from least to most significant by prepending
			// each remainder; for example 26 in base 16 gives remainder 10 ('a'), then 1, so the
			// result is "1a".
			while(true){
				if (x < sp)
				{
					ss = c[x] + ss;
					break;
				}
				else
				{
					y = x % sp;
					x = x / sp;
					ss = c[y] + ss;
				}
			}
			return ss;
		}
		/// <summary>
		/// N進数を整数に変更
		/// </summary>
		/// <param name="s">N進数文字列</param>
		/// <param name="sp">分割数</param>
		/// <returns></returns>
		public static int NToInt(String s, int sp){
			return BitConverter.ToInt32(NToByte(s, sp), 0);
		}
		
		/// <summary>
		/// N進数をバイト配列に変更
		/// </summary>
		/// <param name="s">N進数文字列</param>
		/// <param name="sp">分割数</param>
		/// <returns></returns>
		public static byte[] NToByte(String s, int sp){
			// Lower-casing lets upper-case hex digits match, because getChar supplies only
			// lower-case letters.
			s = s.ToLower();
			char[] c = getChar(sp);
			int a = 0;
			long sum = 0L;
			int e = s.Length;
			int b = 0;
			for (int i = e - 1; i >= 0; i--)
			{
				b = e - i - 1;
				char d = s[i];
				a = Array.IndexOf(c, d);
				if (a < 0)
				{
					// Any character outside the first sp digits, for example 'g' in base 16, is
					// rejected with IndexOutOfRangeException.
					throw new System.IndexOutOfRangeException();
				}
				sum += a * (long)Math.Pow(sp, b);
			}
			// Only the low 32 bits are kept, so an 8-digit hex string fits exactly and any higher
			// digits are dropped.
			uint t = (uint)(sum & 0xFFFFFFFF);
			byte[] u = BitConverter.GetBytes(t);
			return u;
		}
		
		/// <summary>
		/// N進数に使用される文字列
		/// </summary>
		/// <param name="count">進対応数</param>
		/// <returns></returns>
		public static char[] getChar(int count){
			// Digits come first, '0' to '9', then lower-case letters from 'a'; base 16 uses
			// "0123456789abcdef".
			char[] c = new char[count];
			for (int i = 0; i < 10 && i < count; i++)
			{
				c[i] = (char)('0' + i);
			}
			if (count > 10)
			{
				for (int i = 0; i < count - 10; i++)
				{
					c[i + 10] = (char)('a' + i);
				}
			}
			return c;
		}
		
		
		/// <summary>
		/// アマゾンへ
		/// </summary>
		public static void goToAmazon()
		{
			
			System.Diagnostics.Process.Start(amazonUrl);
		}
		
		/// <summary>
		/// カラーチェック
		/// </summary>
		public static bool checkColor(string stColor)
		{
			bool result = false;
			// Accepts only the exact lower-case names in colorArray; "#fff" or "Red" return false.
			foreach(string c in DalvoDexUtils.colorArray){
				if(c.Equals(stColor)){
					result = true;
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// 色を取得
		/// </summary>
		/// <param name="commentColor"></param>
		/// <returns></returns>
		public static Color getCommentColor(string commentColor){
			Color color = Color.White;
			switch (commentColor) {
				case "white":
					color = Color.White;
					break;
				case "red":
					color = Color.Red;
					break;
				case "pink":
					color = Color.Pink;
					break;
				case "orange":
					color = Color.Orange;
					break;
				case "yellow":
					color = Color.Yellow;
					break;
				case "green":
					color = Color.Green;
					break;
				case "cyan":
					color = Color.Cyan;
					break;
				case "blue":
					color = Color.Blue;
					break;
				case "purple":
					color = Color.Purple;
					break;
				case "black":
					color = Color.FromArgb(7,7,7);
					break;
				default:
					// An unknown name without '#' stays white.
					if (commentColor.StartsWith("#")) {
						color = colorFromStr(commentColor);
					}
					break;
			}
			return color;
		}
		
		/// <summary>
		/// #FFFFFF を color objectにして返す
		/// </summary>
		/// <param name="commentColor"></param>
		/// <returns></returns>
		public static Color colorFromStr(string commentColor){
			if (commentColor.StartsWith("#")) {
				//16進数 #ffffff (#fffは各桁を重ねて#ffffffとする)
				string hex = commentColor.Substring(1);
				if (hex.Length == 3) {
					// Short form doubles each digit; for example "#f80" becomes "ff8800".
					hex = new string(new char[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
				}
				// The "ff" prefix supplies the alpha byte, so "ff8800" becomes "ffff8800", which
				// NToInt reads as the int 0xFFFF8800 and FromArgb turns into a fully opaque
				// colour.
				string colorstr = "ff" + hex;
				int color = NToInt(colorstr, 16);
				Color col = Color.FromArgb(color);
				return col;
			}else{
				throw new Exception("不正なコマンドです。");
			}
		}
		
		/// <summary>
		/// yyyyMMddHHmmss -> DateTime
		/// </summary>
		/// <param name="stValue"></param>
		/// <returns></returns>
		public static DateTime getDateTime(string stValue){
			// Fixed positions: year in characters 0-3, then month, day, hour, minute and second,
			// two characters each. Non-digits make int.Parse throw, and values out of range make
			// the DateTime constructor throw.
			if(stValue.Length != 14){
				throw new Exception("不正な日時です。");
			}
			string tmp = null;
			tmp = stValue.Substring(0, 4);
			int yyyy = int.Parse(tmp);
			tmp = stValue.Substring(4, 2);
			int mm = int.Parse(tmp);
			tmp = stValue.Substring(6, 2);
			int dd = int.Parse(tmp);
			tmp = stValue.Substring(8, 2);
			int hh = int.Parse(tmp);
			tmp = stValue.Substring(10, 2);
			int mi = int.Parse(tmp);
			tmp = stValue.Substring(12, 2);
			int ss = int.Parse(tmp);
			DateTime result = new DateTime(yyyy,mm,dd,hh,mi,ss,0);
			return result;
		}
		
		/// <summary>
		/// 番組IDチェック
		/// </summary>
		/// <param name="stFileName"></param>
		/// <returns></returns>
		public static bool validateFileName(string stFileName){
			// A case-sensitive prefix check against the five site constants; null or blank input
			// returns false.
			if(stFileName == null || stFileName.Trim().Length == 0){
				return false;
			}
			if (stFileName.StartsWith(nicovideo_uri)){
				return true;
			}
			if (stFileName.StartsWith(saymove_uri)){
				return true;
			}
			if (stFileName.StartsWith(nicodvd_uri)){
				return true;
			}
			if (stFileName.StartsWith(momovideo_uri)){
				return true;
			}
			if (stFileName.StartsWith(himawari_uri)){
				return true;
			}
			return false;
		}
	}
}
