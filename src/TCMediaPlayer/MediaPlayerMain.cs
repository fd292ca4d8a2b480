/*
 * Starts the player process: Main loads the ini and option files and parses the command line, then
 * loads the favourite list, initializes the shared MediaPlayerControl and builds the play list
 * before opening the window. That order matters because createPlayList, selectDVDTrack,
 * loadComments and checkComment read settings back through MediaPlayerControl.getInstance(). The
 * player talks to the main program over TCP: it sends error, favourite-change and end messages to
 * iniFileInfo.mainTcpPort, and createMessageWorker listens on the player's own port for end and
 * option messages. PlayerWindow calls loadComments and checkComment to fetch comments and mark NG
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using DalvoDex.player.core;
using DalvoDex.player.data;
using DalvoDex.player.message;
using DalvoDex.player.utils;

namespace DalvoDex.player
{
    /// <summary>
    /// 番組プレーヤー(TCMediaPlayer.exe)の起動
    /// </summary>
    public static class MediaPlayerMain
    {
        private const string alart_title = "DalvoDex Player";

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            DalvoDexUtils.initialize();

            IniFileInfo iniFileInfo = new IniFileInfo();
            iniFileInfo.loadFromFile();
            OptionInfo optionInfo = new OptionInfo();
            CommandLineInfo commandLineInfo;
            try
            {
                // A missing option file leaves the defaults of a new OptionInfo.
                if (optionInfo.IsOptionFileExist())
                {
                    optionInfo.loadFromFile();
                }
                commandLineInfo = analyzeCommandLine(Environment.GetCommandLineArgs());
            }
            catch (Exception ex)
            {
                // The player's own port is not known yet when this fails, so only a dialog is
                // shown, unlike the later failure path, which also sends messages.
                MessageDlgUtil.ShowErrorMessage(null, ex.Message, alart_title);
                return;
            }

            FavoriteList2 favoriteList = new FavoriteList2();
            List<FavoriteInfo> playList = null;
            try
            {
                favoriteList.loadFromFile(DalvoDexUtils.getFavoritePath(optionInfo));
                // initialize must run before createPlayList, which reads favoriteList through
                // getInstance.
                MediaPlayerControl.initialize(optionInfo, iniFileInfo, commandLineInfo, favoriteList);
                playList = createPlayList(commandLineInfo);
            }
            catch (Exception ex)
            {
                // An error message and then an end message, each carrying this player's port, are
                // sent before the dialog blocks.
                new PlayerErrorMessage(commandLineInfo.tcpPort).sendTcp(iniFileInfo.mainTcpPort);
                new PlayerEndMessage(commandLineInfo.tcpPort).sendTcp(iniFileInfo.mainTcpPort);
                MessageDlgUtil.ShowErrorMessage(null, ex.Message, alart_title);
                return;
            }

            // Runs before the DVD dialogs and before loadComments creates any niconico portal.
            niconico.staticInit(iniFileInfo.regExpIniInfo);
            foreach (FavoriteInfo favoriteInfo in playList)
            {
                // Each DVD favourite shows its own track dialog before the window opens.
                selectDVDTrack(favoriteInfo);
            }

            // Only group mode gives the window its list of favourites on the left.
            PlayerWindow window = new PlayerWindow(playList, commandLineInfo.playerMode == PlayerMode.group);
            createMessageWorker(window);
            Application.Run(window);
        }

        /// <summary>
        /// 本体からのメッセージ(終了・オプション変更)を受ける。閉じたら本体に終了を知らせる
        /// </summary>
        public static PlayerMessageWorker createMessageWorker(Form window)
        {
            MediaPlayerControl control = MediaPlayerControl.getInstance();
            int tcpPort = control.commandLineInfo.tcpPort;
            PlayerMessageWorker messageWorker = new PlayerMessageWorker(window, tcpPort);
            // 閉じる処理はdoEndでワーカーの終了を待つので、ワーカーのInvokeが戻ってから閉じる
            messageWorker.onPlayerEnd = delegate(PlayerEndMessage message) { window.BeginInvoke(new MethodInvoker(window.Close)); };
            // The shared OptionInfo object stays in place; copy is called on it with the received
            // options.
            messageWorker.onOptionModify = delegate(OptionModifyMessage message) { control.optionInfo.copy(message.optionInfo); };
            // The worker starts only once the window is shown, so the window has a handle by the
            // time onPlayerEnd calls BeginInvoke.
            window.Shown += delegate { messageWorker.doStart(); };
            window.FormClosed += delegate
            {
                // Runs whether the close came from the user or from an end message: the end
                // message goes out first, then doEnd waits for the worker.
                new PlayerEndMessage(tcpPort).sendTcp(control.iniFileInfo.mainTcpPort);
                messageWorker.doEnd();
            };
            return messageWorker;
        }

        /// <summary>
        /// コマンドライン解析(引数が足りない・ポートが数値でないときも不正な引数とする)
        /// </summary>
        public static CommandLineInfo analyzeCommandLine(string[] args)
        {
            try
            {
                // Only these two exception types are rewrapped; any other exception from
                // analyzeMediaPlayer passes through unchanged to Main's catch.
                return CommandLineUtils.analyzeMediaPlayer(args);
            }
            catch (IndexOutOfRangeException)
            {
                throw new Exception("コマンドライン引数が不正です。");
            }
            catch (FormatException)
            {
                throw new Exception("コマンドライン引数が不正です。");
            }
        }

        /// <summary>
        /// 起動モードから再生するお気に入りを作る(グループはその順に複数)
        /// </summary>
        public static List<FavoriteInfo> createPlayList(CommandLineInfo commandLineInfo)
        {
            List<FavoriteInfo> playList = new List<FavoriteInfo>();
            FavoriteInfo favoriteInfo = null;
            switch (commandLineInfo.playerMode)
            {
                // newfile: a new favourite from the given file name, loaded below.
                case PlayerMode.newfile:
                    favoriteInfo = new FavoriteInfo(commandLineInfo.fileName);
                    break;
                case PlayerMode.favorite:
                    favoriteInfo = MediaPlayerControl.getInstance().favoriteList.getFavoriteInfo(commandLineInfo.favoriteId);
                    // An id missing from the list gets a new favourite built from the id and file
                    // name; in both cases the command-line file name replaces favoriteFileName.
                    if (favoriteInfo == null)
                    {
                        favoriteInfo = new FavoriteInfo(commandLineInfo.favoriteId, commandLineInfo.fileName);
                    }
                    favoriteInfo.favoriteFileName = commandLineInfo.fileName;
                    break;
                case PlayerMode.group:
                    ContinuousGroupInfo groupInfo = new ContinuousGroupInfo();
                    groupInfo.groupId = commandLineInfo.groupId;
                    groupInfo.groupFileName = commandLineInfo.fileName;
                    groupInfo.loadFromFile();
                    // Group mode returns early: each member not yet loaded is loaded and added in
                    // the group's order, and an empty group gives an empty list.
                    foreach (FavoriteInfo groupFavorite in groupInfo.favoriteList)
                    {
                        if (!groupFavorite.isLoad)
                        {
                            groupFavorite.loadFromFile();
                        }
                        playList.Add(groupFavorite);
                    }
                    return playList;
                case PlayerMode.directplay:
                    // directplay: a favourite with one comment source, the URL from the command
                    // line with a fetch count of 1000, marked loaded so no file is read.
                    favoriteInfo = new FavoriteInfo(MediaPlayerControl.getInstance().favoriteList, commandLineInfo.url, new PlayMediaInfo(""), null);
                    CommentUrlInfo commentUrlInfo = new CommentUrlInfo();
                    commentUrlInfo.commentUrl = commandLineInfo.url;
                    commentUrlInfo.commentCount = 1000;
                    favoriteInfo.portalList.Add(commentUrlInfo);
                    favoriteInfo.isLoad = true;
                    break;
            }
            // For any mode outside the four cases favoriteInfo is still null and this line throws,
            // which Main's catch reports.
            if (!favoriteInfo.isLoad)
            {
                favoriteInfo.loadFromFile();
            }
            playList.Add(favoriteInfo);
            return playList;
        }

        /// <summary>
        /// DVDのお気に入りはコメント対象のトラックを選ばせ、OKなら保存して本体に知らせる
        /// </summary>
        public static void selectDVDTrack(FavoriteInfo favoriteInfo)
        {
            // Only favourites whose media is a DVD are asked; a null playMediaInfo counts as not a
            // DVD.
            if (favoriteInfo.playMediaInfo == null || favoriteInfo.playMediaInfo.mediaType != PlayerMediaType.dvd)
            {
                return;
            }
            DVDDlg dlg = new DVDDlg(favoriteInfo.playMediaInfo.trackList);
            // Cancelling saves nothing and sends nothing.
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            MediaPlayerControl control = MediaPlayerControl.getInstance();
            // Temporary favourites go to their temp file and others to the favourite folder from
            // the options; then the main program receives the id, name and file name.
            if (favoriteInfo.isTmp)
            {
                favoriteInfo.saveToTmpFile();
            }
            else
            {
                favoriteInfo.saveToFile(DalvoDexUtils.getFavoritePath(control.optionInfo));
            }
            FavoriteModifyMessage message = new FavoriteModifyMessage(control.commandLineInfo.tcpPort);
            message.favoriteId = favoriteInfo.favoriteId;
            message.favoriteName = favoriteInfo.favoriteName;
            message.fileName = favoriteInfo.favoriteFileName;
            message.sendTcp(control.iniFileInfo.mainTcpPort);
        }

        /// <summary>
        /// お気に入りのコメント取得元ごとにポータルを作ってコメントを読み込む
        /// (ローカルのコメントファイルには読み込み処理がないので対象外)
        /// </summary>
        public static List<MoviePortal> loadComments(FavoriteInfo favoriteInfo, Control parent, PenaltyOutLogic penaltyOutLogic)
        {
            OptionInfo optionInfo = MediaPlayerControl.getInstance().optionInfo;
            List<MoviePortal> portalList = new List<MoviePortal>();
            foreach (CommentUrlInfo commentUrlInfo in favoriteInfo.portalList)
            {
                MoviePortal portal;
                // Sources of any other media type get no portal and are skipped without error.
                if (commentUrlInfo.commentMediaType == CommentMediaType.commentUrl)
                {
                    portal = new niconico(optionInfo, favoriteInfo, parent);
                }
                else if (commentUrlInfo.commentMediaType == CommentMediaType.realiveHistory)
                {
                    portal = new RealivePortal(optionInfo, favoriteInfo, parent);
                }
                else
                {
                    continue;
                }
                // One failed login aborts the whole load, and portals already built in this call
                // are dropped with the exception.
                if (!portal.login(commentUrlInfo.commentUrl))
                {
                    throw new Exception("ログインできませんでした。(" + commentUrlInfo.commentUrl + ")");
                }
                portal.loadLocalComment(commentUrlInfo, favoriteInfo, commentUrlInfo.commentCount);
                // ペナルティ外出しは表示する順(vpos順)に数える
                foreach (nicoComment comment in portal.beforeList)
                {
                    checkComment(favoriteInfo, penaltyOutLogic, comment);
                }
                portalList.Add(portal);
            }
            return portalList;
        }

        /// <summary>
        /// NGとペナルティ外出しの判定(NGならngFlagが立つ)
        /// </summary>
        public static void checkComment(FavoriteInfo favoriteInfo, PenaltyOutLogic penaltyOutLogic, nicoComment comment)
        {
            // ngCheck runs first, then penalty-out only when the favourite uses it; penalty-out
            // can set ngFlag, but this method never clears it.
            PlayerNGUtils.ngCheck(favoriteInfo, MediaPlayerControl.getInstance().optionInfo, comment);
            if (favoriteInfo.isPenaltyOutUsed && penaltyOutLogic.checkCommentNGCheck(comment))
            {
                comment.ngFlag = true;
            }
        }
    }
}
