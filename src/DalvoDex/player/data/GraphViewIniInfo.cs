/*
 * Holds the graph view window position, size and image output directory, and reads or writes them
 * in the graphView section of an ini file given by path. The defaults are position 0, 0, a size of
 * 800 by 200 and no directory. clone gives a separate object that can be edited without changing
 * the original.
 */
using System;
using System.Text;
using DalvoDex.player.utils;

namespace DalvoDex.player.data
{
    /// <summary>
    /// グラフViewiniファイル情報
    /// </summary>
    [Serializable]
    public class GraphViewIniInfo
    {
        /// <summary>
        /// These are the constructor's defaults, and loadIniInfo also uses them as fallbacks when a
        /// key has no value.
        /// </summary>
        private const int default_left = 0;
        private const int default_top = 0;
        private const int default_width = 800;
        private const int default_height = 200;

        /// <summary>グラフ画面Left位置</summary>
        public int left { get; set; }
        
        /// <summary>グラフ画面Top位置</summary>
        public int top { get; set; }
        
        /// <summary>グラフ画面Width</summary>
        public int width { get; set; }
        
        /// <summary>グラフ画面Height</summary>
        public int height { get; set; }

        /// <summary>グラフ画像出力ディレクトリ</summary>
        public string graphImageDirectory { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GraphViewIniInfo()
        {
            left = default_left;
            top = default_top;
            width = default_width;
            height = default_height;

            // null means no image directory is set, and fileIniSave then writes no graphImagePath
            // key.
            graphImageDirectory = null;
        }

        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製したオブジェクト</returns>
        public GraphViewIniInfo clone()
        {
            // All five properties are copied. The directory string reference is shared, and
            // strings cannot be modified.
            GraphViewIniInfo ret = new GraphViewIniInfo();
            ret.graphImageDirectory = this.graphImageDirectory;
            ret.height = this.height;
            ret.left = this.left;
            ret.top = this.top;
            ret.width = this.width;

            return ret;
        }

        /// <summary>
        /// ファイルからiniファイル情報を読み込む
        /// </summary>
        public void loadIniInfo(string iniFileName)
        {
            // グラフ画面Left位置
            this.left = WinApiUtils.GetPrivateProfileInt("graphView", "left", default_left, iniFileName);
            // グラフ画面Top位置
            this.top = WinApiUtils.GetPrivateProfileInt("graphView", "top", default_top, iniFileName);
            // グラフ画面Width
            this.width = WinApiUtils.GetPrivateProfileInt("graphView", "width", default_width, iniFileName);
            // グラフ画面Height
            this.height = WinApiUtils.GetPrivateProfileInt("graphView", "height", default_height, iniFileName);

            // グラフ画像保存ディレクトリ
            StringBuilder stringBuilder = new StringBuilder(1024);
            // Reads with a null default and a 1024-character buffer. When graphImagePath is
            // missing or empty, the length is 0 and graphImageDirectory keeps its current value
            // instead of being cleared.
            int len = (int)WinApiUtils.GetPrivateProfileString("graphView", "graphImagePath", null, stringBuilder, 1024, iniFileName);

            if (len > 0)
            {
                graphImageDirectory = stringBuilder.ToString();
            }
        }

        /// <summary>
        /// ファイルへiniファイル情報を保存
        /// </summary>
        public void fileIniSave(string iniFileName)
        {
            // グラフ画面Left位置
            WinApiUtils.WritePrivateProfileString("graphView", "left", this.left.ToString(), iniFileName);
            // グラフ画面Top位置
            WinApiUtils.WritePrivateProfileString("graphView", "top", this.top.ToString(), iniFileName);
            // グラフ画面Width
            WinApiUtils.WritePrivateProfileString("graphView", "width", this.width.ToString(), iniFileName);
            // グラフ画面Height
            WinApiUtils.WritePrivateProfileString("graphView", "height", this.height.ToString(), iniFileName);

            // グラフ画像保存ディレクトリ
            if (graphImageDirectory != null)
            {
                // The write is skipped when the directory is null, so any graphImagePath already
                // in the file stays unchanged.
                WinApiUtils.WritePrivateProfileString("graphView", "graphImagePath", graphImageDirectory, iniFileName);
            }
        }
    }
}
