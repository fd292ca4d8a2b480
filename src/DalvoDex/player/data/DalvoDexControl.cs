/*
 * Holds a single process-wide instance bundling option, ini, favorite and group data with the
 * player process list. initialize must run before getInstance, which returns null until then;
 * calling initialize again replaces the instance. Assignment order inside initialize matters,
 * because creating the process list reads back through getInstance.
 */
using System;

using System.Windows.Forms;

namespace DalvoDex.player.data
{
    public class DalvoDexControl
    {
        private static DalvoDexControl tcControl;

        public OptionInfo optionInfo { get; private set; }
        public FavoriteList2 favoriteList { get; private set; }
        public ContinuousGroupList2 groupList { get; private set; }
        public IniFileInfo iniFileInfo { get; private set; }
        public PlayerProcessList playerProcessList { get; private set; }
        public overlay.data.RealiveHistoryList2 realiveHistoryList { get; set; }

        public EventHandler favoriteMenuEventHandler { get; set; }
        public EventHandler groupMenuEventHandler { get; set; }

        public static void initialize(OptionInfo optionInfo, IniFileInfo iniFileInfo, FavoriteList2 favoriteList, ContinuousGroupList2 groupList)
        {
            tcControl = new DalvoDexControl();
            tcControl.optionInfo = optionInfo;
            tcControl.favoriteList = favoriteList;
            tcControl.groupList = groupList;
            tcControl.iniFileInfo = iniFileInfo;

            // Must come after tcControl and iniFileInfo are assigned, since the PlayerProcessList
            // constructor calls getInstance and reads iniFileInfo.playerTcpPort.
            tcControl.playerProcessList = new PlayerProcessList();

            // Starts empty and is set later through its public setter.
            tcControl.realiveHistoryList = null;
        }

        /// <summary>
        /// Private, so instances come only from initialize.
        /// </summary>
        private DalvoDexControl()
        {
	    }

	    public static DalvoDexControl getInstance()
	    {
		    return tcControl;
	    }


    }
}
