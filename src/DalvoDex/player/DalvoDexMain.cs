/*
 * Starts the application, loading options, favorites, groups and history into the shared
 * DalvoDexControl before the main window is built. The window turns favorites and groups into
 * menus that launch player processes. A PlayerMessageWorker on the ini file's TCP port calls back
 * into the window when a player ends or fails, or when a favorite or group is changed or added.
 * Load and playback failures are shown in dialogs and the code carries on or returns false.
 * Closing the window ends the players, stops the worker and saves the window geometry.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using DalvoDex.overlay.data;
using DalvoDex.player.core;
using DalvoDex.player.data;
using DalvoDex.player.message;
using DalvoDex.player.utils;

namespace DalvoDex.player
{
    /// <summary>
    /// 本体(DalvoDex.exe)の起動
    /// </summary>
    static class DalvoDexMain
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            DalvoDexUtils.initialize();
            // This must come before new DalvoDexForm(). The form's constructor calls
            // DalvoDexControl.getInstance(), and the instance is only set up by
            // DalvoDexControl.initialize inside loadData.
            DalvoDexForm.loadData();
            Application.Run(new DalvoDexForm());
        }
    }

    /// <summary>
    /// 本体のウィンドウ：お気に入り・グループのメニューからプレイヤーを起動する
    /// </summary>
    public class DalvoDexForm : Form
    {
        /// <summary>
        /// This is the caption used for every message box the form and loadData show.
        /// </summary>
        private const string alart_title = "DalvoDex";

        private DalvoDexControl tcControl;
        private PlayerMessageWorker messageWorker;
        public MenuStrip menuStrip { get; private set; }

        public DalvoDexForm()
        {
            tcControl = DalvoDexControl.getInstance();
            // The handlers must be stored before the menus are built below. createFavoriteMenuItem
            // and createGroupMenu attach tcControl's handlers to each item, and setting them later
            // would leave the items without a click action.
            tcControl.favoriteMenuEventHandler = new EventHandler(favoriteMenu_Click);
            tcControl.groupMenuEventHandler = new EventHandler(groupMenu_Click);

            this.Text = alart_title;
            // With Manual, the Location from the ini file is honored; under the default start
            // position Windows would choose the position itself.
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(tcControl.iniFileInfo.mainLeft, tcControl.iniFileInfo.mainTop);
            this.Size = new Size(tcControl.iniFileInfo.mainWidth, tcControl.iniFileInfo.mainHeight);

            menuStrip = new MenuStrip();
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("ファイル(&F)");
            fileMenu.DropDownItems.Add("お気に入りを選択して再生(&S)...", null, selectFavorite_Click);
            fileMenu.DropDownItems.Add("実況履歴を再生(&H)...", null, selectHistory_Click);
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            // Close raises FormClosing, so leaving through this menu also runs the shutdown and
            // geometry save in DalvoDexForm_FormClosing.
            fileMenu.DropDownItems.Add("終了(&X)", null, delegate { this.Close(); });
            menuStrip.Items.Add(fileMenu);
            menuStrip.Items.Add(createFavoriteMenu());
            menuStrip.Items.Add(createGroupMenu());
            // Setting MainMenuStrip marks the strip as the form's menu, and Controls.Add makes it
            // appear. Both steps are needed for the menu to show.
            this.MainMenuStrip = menuStrip;
            this.Controls.Add(menuStrip);

            messageWorker = new PlayerMessageWorker(this, tcControl.iniFileInfo.mainTcpPort);
            messageWorker.onPlayerEnd = new PlayerMessageWorker.PlayerEndDelegate(onPlayerEnd);
            messageWorker.onPlayerError = new PlayerMessageWorker.PlayerErrorDelegate(onPlayerError);
            messageWorker.onFavoriteModify = new PlayerMessageWorker.FavoriteModifyDelegate(onFavoriteModify);
            messageWorker.onFavoriteAdd = new PlayerMessageWorker.FavoriteAddDelegate(onFavoriteAdd);
            messageWorker.onGroupModify = new PlayerMessageWorker.GroupModifyDelegate(onGroupModify);
            // The worker starts listening only when the window is first shown, not in the
            // constructor. No player callback can reach the form before it is on screen.
            this.Shown += delegate { messageWorker.doStart(); };
            this.FormClosing += new FormClosingEventHandler(DalvoDexForm_FormClosing);
        }

        #region 読み込み
        /// <summary>
        /// ini・オプション・お気に入り・グループ・実況履歴を読み込み、DalvoDexControlを生成する。
        /// 読み込みエラーは表示して、読み込めたもので続ける。
        /// </summary>
        public static void loadData()
        {
            // This load runs outside tryLoad, so an exception from the ini file propagates out of
            // loadData and Main instead of being shown as a dialog.
            IniFileInfo iniFileInfo = new IniFileInfo();
            iniFileInfo.loadFromFile();

            OptionInfo optionInfo = new OptionInfo();
            tryLoad(delegate
            {
                // Without an option file, the defaults of the new OptionInfo are kept. The
                // favorite, group and history paths below are all derived from optionInfo, so
                // options are loaded first.
                if (optionInfo.IsOptionFileExist())
                {
                    optionInfo.loadFromFile();
                }
            });

            string startupPath = DalvoDexUtils.getStartupPath();
            string favoritePath = DalvoDexUtils.getFavoritePath(optionInfo);
            FavoriteList2 favoriteList = new FavoriteList2();
            tryLoad(delegate
            {
                Directory.CreateDirectory(favoritePath);
                // Conversion runs only when favoritePath has no bookmark_file yet but the startup
                // folder has one. After a successful conversion the new file exists, so the next
                // start takes the else branch.
                if (!File.Exists(favoritePath + "\\" + FavoriteList.bookmark_file) && File.Exists(startupPath + "\\" + FavoriteList.bookmark_file))
                {
                    // 旧形式のお気に入りを新形式に変換する
                    favoriteList.loadFromFile();
                    favoriteList.oldImport(favoritePath, false);
                    favoriteList.saveToFile(favoritePath);
                    // The old file is deleted only after saveToFile returns. If saving throws,
                    // tryLoad catches it before this line and the startup-folder file remains for
                    // the next start.
                    favoriteList.deleteFile(startupPath);
                }
                else
                {
                    favoriteList.loadFromFile(favoritePath);
                }
            });

            // A null groupPath in the options falls back to DalvoDexUtils.getDefaultGroupPath().
            string groupPath = optionInfo.groupPath != null ? optionInfo.groupPath : DalvoDexUtils.getDefaultGroupPath();
            // The group list is built on the loaded favoriteList, so favorites have to be loaded
            // before groups.
            ContinuousGroupList2 groupList = new ContinuousGroupList2(favoriteList);
            tryLoad(delegate
            {
                Directory.CreateDirectory(groupPath);
                if (!File.Exists(groupPath + "\\" + ContinuousGroupList.group_file) && File.Exists(startupPath + "\\" + ContinuousGroupList.group_file))
                {
                    // 旧形式のグループを新形式に変換する
                    groupList.loadFromFile();
                    groupList.oldImport(groupPath);
                    groupList.saveToFile(groupPath);
                    groupList.deleteFile(startupPath);
                }
                else
                {
                    groupList.loadFromFile(groupPath);
                }
            });

            // The control is created here, after favorites and groups, because the history list is
            // attached to getInstance() below.
            DalvoDexControl.initialize(optionInfo, iniFileInfo, favoriteList, groupList);

            RealiveHistoryList2 historyList = new RealiveHistoryList2(optionInfo);
            tryLoad(delegate
            {
                string historyFile = optionInfo.overlayOption.overlayPath + "\\" + RealiveHistoryList.history_file;
                // loadFromFile4 always runs first. If the file exists and the FileVersion it
                // recorded is below RealiveHistoryList2.newformat_version, the same file is read
                // again through loadFromFile. When the file is missing, only loadFromFile4 runs,
                // and any exception is reported by tryLoad.
                historyList.loadFromFile4(historyFile);
                if (File.Exists(historyFile) && historyList.FileVersion < RealiveHistoryList2.newformat_version)
                {
                    historyList.loadFromFile(historyFile);
                }
            });
            DalvoDexControl.getInstance().realiveHistoryList = historyList;
        }

        /// <summary>
        /// Runs one load step and shows any exception's message with no owner window, because the
        /// form does not exist yet. Whatever the step loaded before the failure stays in its list,
        /// and loadData continues with the next step.
        /// </summary>
        private static void tryLoad(MethodInvoker load)
        {
            try
            {
                load();
            }
            catch (Exception ex)
            {
                MessageDlgUtil.ShowErrorMessage(null, ex.Message, alart_title);
            }
        }
        #endregion

        #region メニュー
        private ToolStripMenuItem createFavoriteMenu()
        {
            // topMenuItem is kept on the favorite list so onFavoriteAdd can append items to the
            // same menu later.
            FavoriteList2 favoriteList = tcControl.favoriteList;
            favoriteList.topMenuItem = new ToolStripMenuItem("お気に入り(&B)");
            foreach (FavoriteInfo favoriteInfo in favoriteList.itemlist)
            {
                favoriteList.topMenuItem.DropDownItems.Add(createFavoriteMenuItem(favoriteInfo));
            }
            return favoriteList.topMenuItem;
        }

        /// <summary>
        /// Recurses through folders. A folder item gets only child items and no click handler,
        /// while a leaf item uses tcControl's favorite handler. Every item stores its FavoriteInfo
        /// in Tag, and the FavoriteInfo stores its item, so clicks and rename messages can find
        /// each other.
        /// </summary>
        private ToolStripMenuItem createFavoriteMenuItem(FavoriteInfo favoriteInfo)
        {
            if (favoriteInfo.favoriteType == FavoriteType.folder)
            {
                favoriteInfo.menuItem = new ToolStripMenuItem(favoriteInfo.folderName);
                foreach (FavoriteInfo child in favoriteInfo.favorList)
                {
                    favoriteInfo.menuItem.DropDownItems.Add(createFavoriteMenuItem(child));
                }
            }
            else
            {
                favoriteInfo.menuItem = new ToolStripMenuItem(favoriteInfo.favoriteName, null, tcControl.favoriteMenuEventHandler);
            }
            favoriteInfo.menuItem.Tag = favoriteInfo;
            return favoriteInfo.menuItem;
        }

        private ToolStripMenuItem createGroupMenu()
        {
            ContinuousGroupList2 groupList = tcControl.groupList;
            groupList.topMenuItem = new ToolStripMenuItem("グループ(&G)");
            foreach (ContinuousGroupInfo groupInfo in groupList.groupList)
            {
                // Groups form a flat list: each group gets one clickable item whose Tag and
                // menuItem link the item and the ContinuousGroupInfo both ways.
                groupInfo.menuItem = new ToolStripMenuItem(groupInfo.groupName, null, tcControl.groupMenuEventHandler);
                groupInfo.menuItem.Tag = groupInfo;
                groupList.topMenuItem.DropDownItems.Add(groupInfo.menuItem);
            }
            return groupList.topMenuItem;
        }

        private void favoriteMenu_Click(object sender, EventArgs e)
        {
            // Only leaf items built by createFavoriteMenuItem carry this handler, so Tag is always
            // a FavoriteInfo here.
            playFavorite((FavoriteInfo)((ToolStripMenuItem)sender).Tag);
        }

        private void groupMenu_Click(object sender, EventArgs e)
        {
            playGroup((ContinuousGroupInfo)((ToolStripMenuItem)sender).Tag);
        }

        private void selectFavorite_Click(object sender, EventArgs e)
        {
            SelectFavoriteDlg dlg = new SelectFavoriteDlg(tcControl.favoriteList);
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // Each selected favorite is started in turn. Ones already playing or failing to
                // start are skipped, with their own dialog, and the rest continue.
                foreach (FavoriteInfo favoriteInfo in dlg.selectFavoriteList)
                {
                    playFavorite(favoriteInfo);
                }
            }
        }

        private void selectHistory_Click(object sender, EventArgs e)
        {
            SelectHistoryList selectDlg = new SelectHistoryList(tcControl.realiveHistoryList, null);
            if (selectDlg.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            // Playback happens only if both dialogs return OK. The same selectHistory object is
            // passed to the edit dialog and then to playHistory.
            EditHistoryDlg editDlg = new EditHistoryDlg(selectDlg.selectHistory);
            if (editDlg.ShowDialog(this) == DialogResult.OK)
            {
                playHistory(selectDlg.selectHistory);
            }
        }
        #endregion

        #region 再生
        /// <summary>
        /// お気に入りのプレイヤーを起動する(再生中なら何もしない)
        /// </summary>
        public bool playFavorite(FavoriteInfo favoriteInfo)
        {
            // Checks run in a fixed order: already playing, then load if needed, then the per-mode
            // player limit, then process start. isPlaying is set only after a successful start, so
            // any failure leaves the favorite available for another try.
            if (favoriteInfo.isPlaying)
            {
                return false;
            }
            try
            {
                if (!favoriteInfo.isLoad)
                {
                    favoriteInfo.loadFromFile();
                }
            }
            catch (Exception ex)
            {
                MessageDlgUtil.ShowErrorMessage(this, ex.Message, alart_title);
                return false;
            }
            // A temporary favorite is counted against the newplay limit instead of the favorite
            // limit.
            PlayerProcessTypeEnum playMode = favoriteInfo.isTmp ? PlayerProcessTypeEnum.newplay : PlayerProcessTypeEnum.favorite;
            if (!tcControl.playerProcessList.isPlayerRunCheck(playMode))
            {
                MessageDlgUtil.ShowWarningMessage(this, "これ以上プレイヤーを起動できません。", alart_title);
                return false;
            }
            if (tcControl.playerProcessList.startPlayerProcess(favoriteInfo) == null)
            {
                MessageDlgUtil.ShowErrorMessage(this, "プレイヤーを起動できませんでした。", alart_title);
                return false;
            }
            favoriteInfo.isPlaying = true;
            return true;
        }

        /// <summary>
        /// グループのプレイヤーを起動する(再生中なら何もしない)
        /// </summary>
        public bool playGroup(ContinuousGroupInfo groupInfo)
        {
            // Follows the same sequence as playFavorite, but checks capacity under
            // PlayerProcessTypeEnum.group.
            if (groupInfo.isPlaying)
            {
                return false;
            }
            try
            {
                if (!groupInfo.isLoad)
                {
                    groupInfo.loadFromFile();
                }
            }
            catch (Exception ex)
            {
                MessageDlgUtil.ShowErrorMessage(this, ex.Message, alart_title);
                return false;
            }
            if (!tcControl.playerProcessList.isPlayerRunCheck(PlayerProcessTypeEnum.group))
            {
                MessageDlgUtil.ShowWarningMessage(this, "これ以上プレイヤーを起動できません。", alart_title);
                return false;
            }
            if (tcControl.playerProcessList.startPlayerProcess(groupInfo) == null)
            {
                MessageDlgUtil.ShowErrorMessage(this, "プレイヤーを起動できませんでした。", alart_title);
                return false;
            }
            groupInfo.isPlaying = true;
            return true;
        }

        /// <summary>
        /// 実況履歴を一時お気に入りにして新規モードで再生する
        /// </summary>
        public bool playHistory(RealiveHistory history)
        {
            // Wraps the history in a temporary favorite. It has an empty media entry and a single
            // comment source of type realiveHistory with commentCount 1000, and gets the history's
            // name and the current time.
            FavoriteInfo favoriteInfo = new FavoriteInfo(FileUtils.createTmpFile());
            favoriteInfo.favoriteName = history.realiveInfo.RealiveName;
            favoriteInfo.playMediaInfo = new PlayMediaInfo("");
            favoriteInfo.registerDate = DateTime.Now;
            CommentUrlInfo commentUrlInfo = new CommentUrlInfo();
            commentUrlInfo.commentMediaType = CommentMediaType.realiveHistory;
            commentUrlInfo.realiveHistory = history;
            commentUrlInfo.commentCount = 1000;
            favoriteInfo.portalList.Add(commentUrlInfo);
            try
            {
                // If the temporary file cannot be written, nothing is launched and false is
                // returned.
                favoriteInfo.saveToTmpFile();
            }
            catch (Exception ex)
            {
                MessageDlgUtil.ShowErrorMessage(this, ex.Message, alart_title);
                return false;
            }
            // Marking the favorite loaded makes playFavorite skip loadFromFile, so the object
            // built in memory here is used as is.
            favoriteInfo.isLoad = true;
            return playFavorite(favoriteInfo);
        }
        #endregion

        #region プレイヤーからのメッセージ
        public void onPlayerEnd(PlayerEndMessage message)
        {
            // The finished player is identified by the TCP port it sent the message from.
            tcControl.playerProcessList.closePlayerProcess(message.sourceTcpPort);
        }

        public void onPlayerError(PlayerErrorMessage message)
        {
            MessageDlgUtil.ShowErrorMessage(this, "プレイヤーでエラーが発生しました。", alart_title);
        }

        public void onFavoriteModify(FavoriteModifyMessage message)
        {
            // An id not found in the favorite list is ignored.
            FavoriteInfo favoriteInfo = tcControl.favoriteList.getFavoriteInfo(message.favoriteId);
            if (favoriteInfo == null)
            {
                return;
            }
            // The new file name is assigned before reloading. If the reload fails, the name stays
            // changed and the menu text is left as it was.
            favoriteInfo.favoriteFileName = message.fileName;
            try
            {
                favoriteInfo.loadFromFile();
            }
            catch (Exception ex)
            {
                MessageDlgUtil.ShowErrorMessage(this, ex.Message, alart_title);
                return;
            }
            if (favoriteInfo.menuItem != null)
            {
                favoriteInfo.menuItem.Text = favoriteInfo.favoriteName;
            }
        }

        public void onFavoriteAdd(FavoriteAddMessage message)
        {
            FavoriteInfo favoriteInfo = new FavoriteInfo(message.favoriteId, message.fileName);
            favoriteInfo.favoriteName = message.favoriteName;
            favoriteInfo.registerDate = message.registerDate;
            try
            {
                // The favorite is loaded before it is added, so a failed load adds nothing to the
                // list or the menu.
                favoriteInfo.loadFromFile();
            }
            catch (Exception ex)
            {
                MessageDlgUtil.ShowErrorMessage(this, ex.Message, alart_title);
                return;
            }
            tcControl.favoriteList.add(favoriteInfo);
            if (tcControl.favoriteList.topMenuItem != null)
            {
                // A new favorite is appended at the end of the top-level menu, not inside any
                // folder.
                tcControl.favoriteList.topMenuItem.DropDownItems.Add(createFavoriteMenuItem(favoriteInfo));
            }
        }

        public void onGroupModify(GroupModifyMessage message)
        {
            foreach (ContinuousGroupInfo groupInfo in tcControl.groupList.groupList)
            {
                // Groups are matched by groupId with Equals; only the first match is updated, and
                // the loop returns right after it.
                if (groupInfo.groupId.Equals(message.groupId))
                {
                    groupInfo.groupFileName = message.fileName;
                    try
                    {
                        groupInfo.loadFromFile();
                    }
                    catch (Exception ex)
                    {
                        MessageDlgUtil.ShowErrorMessage(this, ex.Message, alart_title);
                        return;
                    }
                    if (groupInfo.menuItem != null)
                    {
                        groupInfo.menuItem.Text = groupInfo.groupName;
                    }
                    return;
                }
            }
        }
        #endregion

        private void DalvoDexForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Players are ended and the message worker is stopped before the geometry is saved, so
            // no player callback arrives during shutdown.
            tcControl.playerProcessList.allEnd();
            messageWorker.doEnd();

            // The current bounds are written back to the same ini fields the constructor read, so
            // the next start reopens at this position and size.
            tcControl.iniFileInfo.mainLeft = this.Left;
            tcControl.iniFileInfo.mainTop = this.Top;
            tcControl.iniFileInfo.mainWidth = this.Width;
            tcControl.iniFileInfo.mainHeight = this.Height;
            tcControl.iniFileInfo.saveToFile();
        }
    }
}
