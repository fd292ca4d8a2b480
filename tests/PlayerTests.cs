/*
 * Exercises the player side: initialize saves a live-history favorite, a DVD favorite and a group
 * file into fresh folders, reloads the favorite list from disk and passes it, with options, an ini
 * port and parsed command-line arguments, to MediaPlayerControl.initialize. The tests then turn
 * command lines into play lists, load and NG-check comments, pick DVD tracks, and exchange TCP
 * messages with the main program. Messages the player sends are caught by a TcpListener on
 * mainPort and read back with BinaryFormatter; messages to the player are sent to playerPort. Each
 * test calls initialize before it uses MediaPlayerControl.getInstance() or the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using DalvoDex.overlay.data;
using DalvoDex.player;
using DalvoDex.player.core;
using DalvoDex.player.data;
using DalvoDex.player.message;
using DalvoDex.player.utils;

namespace DalvoDex.Tests
{
    /// <summary>プレイヤー: 起動モード、コメントの読み込み、DVDのトラック選択、本体とのメッセージ</summary>
    public class PlayerTests
    {
        /// <summary>
        /// The ini passes mainPort as the main program's port and the command lines pass playerPort
        /// as the player's own, so listeners and senders below meet on these two numbers.
        /// </summary>
        const int mainPort = 36021;
        const int playerPort = 37021;

        /// <summary>実況履歴のお気に入り(TCF1)とグループ(TCG1)を置いて、プレイヤーを初期化する</summary>
        static FavoriteList2 initialize(string[] args, out string groupFile)
        {
            TestUtil.useStartupDir();
            // プレイヤーのプロセスには本体のDalvoDexControlがない
            typeof(DalvoDexControl).GetField("tcControl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            OptionInfo option = new OptionInfo();
            // A global NG on the comment text NG, which flags the second post of the history log
            // below.
            option.ngList.add(new NGInfo { ngType = NGInfoType.comment, text = "NG" });
            option.favoritePath = TestUtil.newDir();
            IniFileInfo ini = new IniFileInfo();
            ini.mainTcpPort = mainPort;
            FavoriteList2 list = new FavoriteList2();
            RealiveHistory history = PortalTests.loadHistory(TestUtil.newDir(), "2ch", "dat", "a.dat",
                "n<><>2024/01/01(月) 12:00:05.00 ID:u1<>hello<>\nn<><>2024/01/01(月) 12:00:09.00 ID:u2<>NG word<>\n");
            // Penalty-out is on for this favorite; its comments come from a history portal capped
            // at 1000 and a local-file portal whose path this test never creates.
            FavoriteInfo live = new FavoriteInfo(list, "Live", new PlayMediaInfo(""), "white") { favoriteId = "TCF1", isPenaltyOutUsed = true };
            live.portalList.Add(new CommentUrlInfo { commentMediaType = CommentMediaType.realiveHistory, realiveHistory = history, commentCount = 1000 });
            live.portalList.Add(new CommentUrlInfo { commentMediaType = CommentMediaType.localFile, commentFilePath = "/c/x.xml" });
            live.saveToFile(option.favoritePath);
            // Two tracks for the DVD favorite; the DVD test marks the second as a comment target.
            List<TrackInfo> tracks = new List<TrackInfo> { new TrackInfo { TrackName = "t1", SourceURL = "u1" }, new TrackInfo { TrackName = "t2", SourceURL = "u2" } };
            FavoriteInfo dvd = new FavoriteInfo(list, "Dvd", new PlayMediaInfo("D:", tracks), "white") { favoriteId = "TCF2" };
            dvd.saveToFile(option.favoritePath);
            list.add(live);
            list.add(dvd);
            list.saveToFile(option.favoritePath);
            // The group lists TCF2 before TCF1, so a group play list comes out as Dvd then Live,
            // the reverse of the order the favorites were added.
            groupFile = TestUtil.write(TestUtil.newDir(), "TCG1.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Group version=\"6.0\" id=\"TCG1\" name=\"G\"><FavoriteList><Favorite id=\"TCF2\"/><Favorite id=\"TCF1\"/></FavoriteList></Group>");

            // Reloaded from disk, so the player works on the saved files rather than on the
            // objects built above.
            FavoriteList2 loaded = new FavoriteList2();
            loaded.loadFromFile(option.favoritePath);
            // The caller's arguments are parsed here; the first test later reads them back through
            // commandLineInfo.
            MediaPlayerControl.initialize(option, ini, MediaPlayerMain.analyzeCommandLine(args), loaded);
            return loaded;
        }

        [Fact]
        public void CommandLineModesGiveTheFavoritesToPlay()
        {
            string groupFile;
            FavoriteList2 list = initialize(new[] { "TCMediaPlayer.exe", "27001", "direct", "http://www.nicovideo.jp/watch/sm9" }, out groupFile);
            string live = list.getFavoriteInfo("TCF1").favoriteFileName;

            // Arguments are program name, port, mode, favorite id and favorite file; the port
            // comes back as tcpPort.
            CommandLineInfo info = MediaPlayerMain.analyzeCommandLine(new[] { "p", "27005", "favorite", "TCF1", live });
            Assert.Equal(27005, info.tcpPort);
            Assert.Equal(PlayerMode.favorite, info.playerMode);
            // The favorite is found by id in the list given to initialize: the same object, not a
            // fresh copy read from the file.
            FavoriteInfo favorite = Assert.Single(MediaPlayerMain.createPlayList(info));
            Assert.Same(list.getFavoriteInfo("TCF1"), favorite);
            Assert.Equal(CommentMediaType.realiveHistory, favorite.portalList[0].commentMediaType);

            // new mode reads the file into a temporary favorite that keeps its saved name.
            FavoriteInfo newFile = Assert.Single(MediaPlayerMain.createPlayList(MediaPlayerMain.analyzeCommandLine(new[] { "p", "27005", "new", live })));
            Assert.True(newFile.isTmp);
            Assert.Equal("Live", newFile.favoriteName);

            List<FavoriteInfo> group = MediaPlayerMain.createPlayList(MediaPlayerMain.analyzeCommandLine(new[] { "p", "27005", "group", "TCG1", groupFile }));
            Assert.Equal(new[] { "Dvd", "Live" }, group.ConvertAll(f => f.favoriteName));

            // The direct-mode line parsed by initialize gives one favorite whose first portal
            // holds the URL from the command line.
            FavoriteInfo direct = Assert.Single(MediaPlayerMain.createPlayList(MediaPlayerControl.getInstance().commandLineInfo));
            Assert.Equal("http://www.nicovideo.jp/watch/sm9", direct.portalList[0].commentUrl);

            // Cases: nothing after the program name, a port that is not a number, an unknown mode,
            // and favorite mode without a file; each fails with the same message.
            foreach (string[] bad in new[] { new[] { "p" }, new[] { "p", "x", "new", "f" }, new[] { "p", "1", "play", "f" }, new[] { "p", "1", "favorite", "TCF1" } })
            {
                Exception ex = Assert.ThrowsAny<Exception>(() => MediaPlayerMain.analyzeCommandLine(bad));
                Assert.Equal("コマンドライン引数が不正です。", ex.Message);
            }
        }

        [Fact]
        public void FavoriteSourcesGiveCheckedComments()
        {
            string groupFile;
            FavoriteList2 list = initialize(new[] { "p", playerPort.ToString(), "favorite", "TCF1", "f" }, out groupFile);
            FavoriteInfo live = list.getFavoriteInfo("TCF1");
            live.loadFromFile();
            // Only one portal comes back, though the favorite lists two sources; the local-file
            // source points at a path that was never created.
            List<MoviePortal> portals = MediaPlayerMain.loadComments(live, null, new PenaltyOutLogic(live, MediaPlayerControl.getInstance().optionInfo));
            MoviePortal portal = Assert.Single(portals);
            // Both posts of the log are kept; the second is flagged by the global NG entry rather
            // than removed.
            Assert.Equal(2, portal.beforeList.Count);
            Assert.False(portal.beforeList[0].ngFlag);
            Assert.True(portal.beforeList[1].ngFlag);

            // 新しい順のログでも、NGが上限に達した後の書き込みが外される
            OptionInfo option = MediaPlayerControl.getInstance().optionInfo;
            option.penaltyOutOption.isCountFilter = true;
            option.penaltyOutOption.countFilter = new PenaltyOut { type = PenaltyOutType.countfilter, limitCount = 2 };
            FavoriteInfo newestFirst = new FavoriteInfo(list, "New", new PlayMediaInfo(""), "white") { isPenaltyOutUsed = true };
            // All four posts come from ID s1, and the log lists them newest first.
            newestFirst.portalList.Add(new CommentUrlInfo { commentMediaType = CommentMediaType.realiveHistory, commentCount = 1000,
                realiveHistory = PortalTests.loadHistory(TestUtil.newDir(), "2ch", "dat", "b.dat",
                    "n<><>2024/01/01(月) 12:05:00.00 ID:s1<>five<>\nn<><>2024/01/01(月) 12:04:00.00 ID:s1<>four<>\n"
                    + "n<><>2024/01/01(月) 12:02:00.00 ID:s1<>NG two<>\nn<><>2024/01/01(月) 12:01:00.00 ID:s1<>NG one<>\n") });
            portal = Assert.Single(MediaPlayerMain.loadComments(newestFirst, null, new PenaltyOutLogic(newestFirst, option)));
            // In time order NG one and NG two are s1's first two posts and reach the limit of 2,
            // so four and five are flagged as well although their text is clean.
            Assert.Equal(new[] { true, true, true, true }, portal.beforeList.ConvertAll(c => c.ngFlag));
        }

        static T find<T>(Control parent, string name) where T : Control
        {
            // Same lookup as in MainProgramTests: whole control tree, first match, throws when
            // nothing matches.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void DvdTracksAreChosenSavedAndReported()
        {
            string groupFile;
            FavoriteList2 list = initialize(new[] { "p", playerPort.ToString(), "favorite", "TCF2", "f" }, out groupFile);
            FavoriteInfo dvd = list.getFavoriteInfo("TCF2");
            dvd.loadFromFile();

            DVDDlg dlg = new DVDDlg(dvd.playMediaInfo.trackList);
            // OK with no track checked is refused with a message, and closing the dialog then
            // gives Cancel.
            UiScript ui = new UiScript(() => find<Button>(dlg, "btnOk").PerformClick(), () => dlg.Close());
            Assert.Equal(DialogResult.Cancel, dlg.ShowDialog());
            Assert.Equal(new[] { "コメント対象のトラックを選択してください。" }, ui.messages);

            // Listening starts before selectDVDTrack, so the player's connection to the main port
            // waits in the backlog until AcceptTcpClient takes it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, mainPort);
            listener.Start();
            // The step finds the dialog opened inside selectDVDTrack by its form name, checks the
            // second track and confirms.
            ui = new UiScript(() =>
            {
                DVDDlg open = (DVDDlg)Application.OpenForms["DVDDlg"];
                find<CheckedListBox>(open, "lstDVDTrack").SetItemChecked(1, true);
                find<Button>(open, "btnOk").PerformClick();
            });
            MediaPlayerMain.selectDVDTrack(dvd);
            FavoriteModifyMessage message;
            using (TcpClient client = listener.AcceptTcpClient())
            {
                // The player sends one serialized FavoriteModifyMessage over the connection.
                message = (FavoriteModifyMessage)new BinaryFormatter().Deserialize(client.GetStream());
            }
            listener.Stop();
            Assert.Equal("TCF2", message.favoriteId);
            // The source port is the player port from the command line given to initialize.
            Assert.Equal(playerPort, message.sourceTcpPort);

            // The file named in the message holds the choice: only the second track is a comment
            // target.
            FavoriteInfo saved = new FavoriteInfo("TCF2", message.fileName);
            saved.loadFromFile();
            Assert.False(saved.playMediaInfo.trackList[0].commentTarget);
            Assert.True(saved.playMediaInfo.trackList[1].commentTarget);
        }

        [Fact]
        public void PlayerAppliesOptionsAndEndsOnTheMainProgramsMessage()
        {
            string groupFile;
            FavoriteList2 list = initialize(new[] { "p", playerPort.ToString(), "group", "TCG1", "f" }, out groupFile);
            // The group command line here carries port 1 only to build the play list; messages
            // below still reach the player on playerPort.
            List<FavoriteInfo> playList = MediaPlayerMain.createPlayList(MediaPlayerMain.analyzeCommandLine(new[] { "p", "1", "group", "TCG1", groupFile }));
            PlayerWindow window = new PlayerWindow(playList, true);
            // Starts the worker that receives messages for the window.
            MediaPlayerMain.createMessageWorker(window);
            // Opened before the window is shown, so the end message the player sends when it
            // closes can be accepted later.
            TcpListener listener = new TcpListener(IPAddress.Loopback, mainPort);
            listener.Start();
            window.Show();
            Assert.Equal(2, window.lstFavorite.Items.Count);
            // Selecting Live, the second entry, lists its two history posts; column 3 of the
            // second, NG-flagged row reads NG.
            window.lstFavorite.SelectedIndex = 1;
            Assert.Equal(2, window.lstComment.Items.Count);
            Assert.Equal("NG", window.lstComment.Items[1].SubItems[3].Text);

            OptionInfo changed = new OptionInfo();
            changed.commentColor = "purple";
            bool closed = false;
            window.FormClosed += delegate { closed = true; };
            // Sent from the main port to the player port; the player swaps in the new options,
            // which is polled until commentColor changes or about five seconds pass.
            new OptionModifyMessage(mainPort, changed).sendTcp(playerPort);
            for (int i = 0; i < 200 && MediaPlayerControl.getInstance().optionInfo.commentColor != "purple"; i++) { Application.DoEvents(); Thread.Sleep(25); }
            Assert.Equal("purple", MediaPlayerControl.getInstance().optionInfo.commentColor);

            // このプログラムのものでない型のメッセージは受け取らない
            new ForeignEndMessage(mainPort).sendTcp(playerPort);
            // About one second of pumping, long enough for the foreign message to close the window
            // had it been accepted.
            for (int i = 0; i < 40; i++) { Application.DoEvents(); Thread.Sleep(25); }
            Assert.False(closed);

            // The real end message closes the window, and on closing the player sends its own
            // PlayerEndMessage to mainPort, carrying playerPort.
            new PlayerEndMessage(mainPort).sendTcp(playerPort);
            for (int i = 0; i < 200 && !closed; i++) { Application.DoEvents(); Thread.Sleep(25); }
            Assert.True(closed);
            using (TcpClient client = listener.AcceptTcpClient())
            {
                PlayerEndMessage end = (PlayerEndMessage)new BinaryFormatter().Deserialize(client.GetStream());
                Assert.Equal(playerPort, end.sourceTcpPort);
            }
            listener.Stop();
        }

        /// <summary>
        /// Carries the same data as PlayerEndMessage but is a type from the test assembly;
        /// Serializable lets BinaryFormatter send it.
        /// </summary>
        [Serializable]
        class ForeignEndMessage : PlayerEndMessage
        {
            public ForeignEndMessage(int sourceTcpPort) : base(sourceTcpPort) { }
        }
    }
}
