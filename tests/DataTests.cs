/*
 * Round-trip tests for the player's saved data. Each test writes options, ini settings, favorites,
 * groups or live-comment histories to files in a new folder, reads them into new objects and
 * asserts that the values come back. Several tests then edit a saved file by hand to check how the
 * loader falls back or refuses. TestUtil.useStartupDir gives a test a new startup folder, so fixed
 * file names such as playeroption.xml, TCPlayer.ini, bookmark.xml and grouplist.xml start out
 * absent. history2ch builds a loaded 2ch history from an index file and is shared by the favorites
 * test and the history test. Loads wrapped in TestUtil.inCommaCulture check that the saved numbers
 * and times are read the same way under a culture with other separators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

using Quarivex.lib.lib2ch;
using DalvoDex.overlay.data;
using DalvoDex.player.core;
using DalvoDex.player.data;
using DalvoDex.player.utils;

namespace DalvoDex.Tests
{
    /// <summary>オプション・ini・お気に入り・グループ・実況履歴の保存と読み込み</summary>
    public class DataTests
    {
        /// <summary>
        /// Writes three files into dir: a one-line dat log, a version 4.0 history file pointing at
        /// that log with one id NG entry, and an index that files the history under category C.
        /// That is why the history is found at historyList[0].childs[0]. Start and end are written
        /// as yyyy/MM/dd HH:mm:ss, with the end one hour after start, which the history test later
        /// checks as endDate. loadFromFile is called on the history itself to read the history
        /// file, as the other tests also do before they read a history's details.
        /// </summary>
        internal static RealiveHistory history2ch(string dir, DateTime start)
        {
            // The log's full path goes into the history's filelist; recreate later copies this
            // file into a folder named after the history id H1.
            string log = TestUtil.write(dir, "log1.dat", "n<>sage<>2024/01/01(月) 12:00:05.12 ID:abcd<>body<>t\n");
            string file = TestUtil.write(dir, "h1.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><history version=\"4.0\" id=\"H1\">"
                + "<dalvodex id=\"R1\" name=\"Session\" type=\"normal\"><realive setdate=\"True\" date=\"" + start.ToString("yyyy/MM/dd HH:mm:ss") + "\" isEndDate=\"False\"/>"
                + "<livemedia type=\"2ch\" boardtype=\"sc\"><live2ch regexp=\"False\" threadname=\"t\" boardname=\"b\" boardurl=\"http://host/board/\"/></livemedia></dalvodex>"
                + "<live start=\"" + start.ToString("yyyy/MM/dd HH:mm:ss") + "\" end=\"" + start.AddHours(1).ToString("yyyy/MM/dd HH:mm:ss") + "\"/>"
                + "<filelist filetype=\"dat\"><file index=\"1\" name=\"" + log + "\"/></filelist>"
                + "<optionInfo><NGList><NGInfo type=\"id\" text=\"abc\" regexp=\"False\"/></NGList></optionInfo></history>");
            string index = TestUtil.write(dir, "index.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><historylist version=\"4.0\"><category name=\"C\">"
                + "<history id=\"H1\" name=\"Session\" filename=\"" + file + "\" type=\"normal\"/></category></historylist>");
            // The list takes an OptionInfo; the recreate step in the history test shows it takes
            // the live comment folder from the option it was given.
            RealiveHistoryList2 list = new RealiveHistoryList2(new OptionInfo());
            list.loadFromFile4(index);
            RealiveHistory history = list.historyList[0].childs[0];
            history.loadFromFile();
            return history;
        }

        [Fact]
        public void OptionsAreSavedAndLoadedBackWithTheTrialCode()
        {
            // A new startup folder holds no playeroption.xml, so IsOptionFileExist is false until
            // saveToFile writes one there.
            TestUtil.useStartupDir();
            OptionInfo option = new OptionInfo();
            option.nicoOption.isUsed = true;
            option.nicoOption.accountName = "a@b";
            option.nicoOption.password = "p";
            option.commentColor = "red";
            option.commentAutoSave = true;
            option.commentPath = TestUtil.newDir();
            option.commentMode = LoadCommentMode.local;
            option.graphViewOption.sumGraphColor = "cyan";
            option.penaltyOutOption.isCountFilter = true;
            // The count filter limit 3 and the command filter with command big are the values
            // checked after loading below.
            option.penaltyOutOption.countFilter = new PenaltyOut { type = PenaltyOutType.countfilter, limitCount = 3 };
            option.penaltyOutOption.isCommandFilter = true;
            option.penaltyOutOption.commandFilterList = new List<PenaltyOut> { new PenaltyOut { type = PenaltyOutType.commandfilter, limitCount = 2, command = "big" } };
            option.favoritePath = TestUtil.newDir();
            option.groupPath = TestUtil.newDir();
            option.ngList.add(new DalvoDex.overlay.data.NGInfo { ngType = NGInfoType.comment, text = "spam" });
            Assert.False(option.IsOptionFileExist());
            // Saving is expected to fill trialCode by itself, since nothing above sets it.
            option.saveToFile();
            Assert.NotNull(option.trialCode);

            // パスワードは平文では保存されない
            Assert.DoesNotContain("password=\"p\"", File.ReadAllText(Path.Combine(DalvoDexUtils.getStartupPath(), "playeroption.xml")));
            // A new object reads the same file back. The password must come back as p even though
            // the file may not hold it in plain text, so the loader has to undo whatever form the
            // saver gives it.
            OptionInfo loaded = new OptionInfo();
            loaded.loadFromFile();
            Assert.True(loaded.isLoadFile);
            Assert.Equal("a@b", loaded.nicoOption.accountName);
            Assert.Equal("p", loaded.nicoOption.password);
            Assert.Equal("red", loaded.commentColor);
            Assert.Equal(option.commentPath, loaded.commentPath);
            Assert.Equal(LoadCommentMode.local, loaded.commentMode);
            Assert.Equal("cyan", loaded.graphViewOption.sumGraphColor);
            Assert.Equal(3, loaded.penaltyOutOption.countFilter.limitCount);
            Assert.Equal("big", loaded.penaltyOutOption.commandFilterList[0].command);
            Assert.Equal(option.favoritePath, loaded.favoritePath);
            Assert.Equal(option.groupPath, loaded.groupPath);
            Assert.Equal("spam", loaded.ngList.itemlist[0].text);
            // The trial date is compared only down to the second through the yyyyMMddHHmmss
            // format, so any fraction of a second is ignored.
            Assert.Equal(option.trialDate.ToString("yyyyMMddHHmmss"), loaded.trialDate.ToString("yyyyMMddHHmmss"));

            // copy is expected to carry over both the account and the trial code from the loaded
            // options.
            OptionInfo copy = new OptionInfo();
            copy.copy(loaded);
            Assert.Equal("a@b", copy.nicoOption.accountName);
            Assert.Equal(loaded.trialCode, copy.trialCode);

            // 解析できないライセンスコードは取り込まれない(体験版のまま)
            string file = Path.Combine(DalvoDexUtils.getStartupPath(), "playeroption.xml");
            // Adds a code attribute to the ShareWare element of the saved file. A new load must
            // leave shareCode and shareCodeAnalyze null for it.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<ShareWare ", "<ShareWare code=\"ABCDE-12345-ABCDE-12345\" "));
            OptionInfo refused = new OptionInfo();
            refused.loadFromFile();
            Assert.Null(refused.shareCode);
            Assert.Null(refused.shareCodeAnalyze);
        }

        [Fact]
        public void IniIsSavedAndLoadedBackWithPortsAndSections()
        {
            // With no TCPlayer.ini in the new startup folder, loading gives the default main port
            // 26001.
            string dir = TestUtil.useStartupDir();
            IniFileInfo defaults = new IniFileInfo();
            defaults.loadFromFile();
            Assert.Equal(26001, defaults.mainTcpPort);

            IniFileInfo ini = new IniFileInfo();
            ini.mainLeft = 11;
            ini.mainWidth = 640;
            ini.playerInfo.volume = 40;
            ini.mainTcpPort = 30001;
            ini.playerTcpPort = 31001;
            ini.graphViewIniInfo.width = 333;
            ini.regExpIniInfo.nicoPlayer = "player(?<playerId>[0-9]+)";
            ini.saveToFile();

            IniFileInfo loaded = new IniFileInfo();
            loaded.loadFromFile();
            Assert.Equal(11, loaded.mainLeft);
            Assert.Equal(640, loaded.mainWidth);
            Assert.Equal(40, loaded.playerInfo.volume);
            Assert.Equal(30001, loaded.mainTcpPort);
            Assert.Equal(31001, loaded.playerTcpPort);
            Assert.Equal(333, loaded.graphViewIniInfo.width);
            Assert.Equal("player(?<playerId>[0-9]+)", loaded.regExpIniInfo.nicoPlayer);

            // createPlayerInfo returns a new object, not the loaded playerInfo, but with the same
            // volume of 40.
            PlayerInfo created = loaded.createPlayerInfo();
            Assert.NotSame(loaded.playerInfo, created);
            Assert.Equal(40, created.volume);

            string file = Path.Combine(dir, "TCPlayer.ini");
            // Rewrites the saved ini with main port 80 and volume 12abc. The asserts show that
            // port 80 is not accepted and falls back to 26001, while the volume keeps its leading
            // digits, giving 12.
            File.WriteAllText(file, File.ReadAllText(file).Replace("main=30001", "main=80").Replace("volume=40", "volume=12abc"));
            IniFileInfo fallback = new IniFileInfo();
            fallback.loadFromFile();
            Assert.Equal(26001, fallback.mainTcpPort);
            Assert.Equal(12, fallback.playerInfo.volume);
        }

        [Fact]
        public void FavoritesAreSavedAndLoadedBackWithEverySourceKind()
        {
            TestUtil.useStartupDir();
            string favDir = TestUtil.newDir();
            FavoriteList2 list = new FavoriteList2();

            FavoriteInfo url = new FavoriteInfo(list, "Fav1", new PlayMediaInfo("/m/movie.mp4"), "red");
            url.favoriteId = IdUtils.makeFavoriteId();
            url.registerDate = new DateTime(2024, 1, 2, 3, 4, 5);
            url.isPenaltyOutUsed = true;
            url.ngList.add(new DalvoDex.overlay.data.NGInfo { ngType = NGInfoType.id, text = "x", isRegExp = true });
            // The first source is a watch URL with a post range of 10 to 20 and two comment
            // shifts, one moving back by 3 and one setting time 50. The second source is a local
            // momo file.
            CommentUrlInfo urlSource = new CommentUrlInfo { commentUrl = "http://www.nicovideo.jp/watch/sm9", commentCount = 500, isPostCommentRange = true };
            urlSource.postCommentRange.startTime = 10;
            urlSource.postCommentRange.endTime = 20;
            urlSource.commentShiftList.Add(new CommentShiftInfo { targetPosition = 0, mode = CommentShiftMode.prevShift, shift = 3 });
            urlSource.commentShiftList.Add(new CommentShiftInfo { targetPosition = 100, mode = CommentShiftMode.setTime, viewPos = 50 });
            url.portalList.Add(urlSource);
            url.portalList.Add(new CommentUrlInfo { commentMediaType = CommentMediaType.localFile, commentFileType = CommentFileType.momo, commentFilePath = "/c/x.xml", commentCount = 1000 });
            list.add(url);

            // Folder A is added after the url favorite, so after loading it is itemlist[1], and
            // the DVD favorite inside it is found by id through the list.
            FavoriteInfo folder = list.addFolder("A");
            List<TrackInfo> tracks = new List<TrackInfo> { new TrackInfo { TrackName = "t1", SourceURL = "u1", commentTarget = true }, new TrackInfo { TrackName = "t2", SourceURL = "u2" } };
            FavoriteInfo dvd = new FavoriteInfo(list, "DVD", new PlayMediaInfo("D:", tracks), "blue");
            dvd.favoriteId = list.makeFavoriteId();
            folder.add(dvd);
            // The DVD's comment source is a 2ch history, so saving and loading must keep the link
            // to history H1.
            RealiveHistory history = history2ch(TestUtil.newDir(), new DateTime(2024, 1, 1, 12, 0, 0));
            dvd.portalList.Add(new CommentUrlInfo { commentMediaType = CommentMediaType.realiveHistory, realiveHistory = history, commentCount = 1000 });

            // Item files are written under the current culture and the list file under the comma
            // culture, and all of them are read back under the comma culture. So the dates and
            // versions in both kinds of file must not depend on culture.
            url.saveToFile(favDir);
            dvd.saveToFile(favDir);
            FavoriteList2 loaded = new FavoriteList2();
            FavoriteInfo url2 = null;
            // 保存した版数と登録日時は、小数点や時刻の区切りが違うカルチャでも読み戻せる
            TestUtil.inCommaCulture(delegate
            {
                list.saveToFile(favDir);
                loaded.loadFromFile(favDir);
                // getFavoriteInfo only finds the entry from the list file; url2.loadFromFile reads
                // the item file that the checks below depend on.
                url2 = loaded.getFavoriteInfo(url.favoriteId);
                Assert.Equal(url.registerDate, url2.registerDate);
                url2.loadFromFile();
            });
            Assert.Equal(2, loaded.itemlist.Count);
            Assert.Equal(FavoriteType.folder, loaded.itemlist[1].favoriteType);
            FavoriteInfo dvd2 = loaded.getFavoriteInfo(dvd.favoriteId);
            // The loaded DVD's parent must be the loaded folder object itself. loadFolder is
            // called before the DVD's media and history are checked.
            Assert.Same(loaded.itemlist[1], dvd2.parent);
            loaded.itemlist[1].loadFolder();

            Assert.Equal("red", url2.commentColor);
            Assert.True(url2.isPenaltyOutUsed);
            Assert.True(url2.ngList.itemlist[0].isRegExp);
            CommentUrlInfo source = url2.portalList[0];
            Assert.Equal("http://www.nicovideo.jp/watch/sm9", source.commentUrl);
            Assert.Equal(500, source.commentCount);
            Assert.Equal(20, source.postCommentRange.endTime);
            Assert.Equal(CommentShiftMode.setTime, source.commentShiftList[1].mode);
            Assert.Equal(50, source.commentShiftList[1].viewPos);
            Assert.Equal(CommentFileType.momo, url2.portalList[1].commentFileType);

            Assert.Equal(PlayerMediaType.dvd, dvd2.playMediaInfo.mediaType);
            Assert.Equal("D:", dvd2.playMediaInfo.DVDDrive);
            Assert.True(dvd2.playMediaInfo.trackList[0].commentTarget);
            Assert.False(dvd2.playMediaInfo.trackList[1].commentTarget);
            // The history comes back as H1 with its board type, board URL and log file list, all
            // read through the favorite's source.
            RealiveHistory history2 = dvd2.portalList[0].realiveHistory;
            Assert.Equal("H1", history2.historyId);
            Assert.Equal(Board2chType.sc, history2.realiveInfo.liveMedia.boardType);
            Assert.Equal("http://host/board/", history2.realiveInfo.liveMedia.boardInfo.boardUrl);
            Assert.Equal(history.fileList[0], history2.fileList[0]);
            // isRealiveUsed is expected to find history H1 among the loaded favorites, here the
            // DVD inside folder A.
            Assert.True(loaded.isRealiveUsed(null, "H1"));

            // 複製は何も共有しない
            CommentUrlInfo clone = source.clone();
            // Changing a comment shift and the post range on the clone leaves the source's values
            // of 3 and 20 untouched.
            clone.commentShiftList[0].shift = 99;
            clone.postCommentRange.endTime = 99;
            Assert.Equal(3, source.commentShiftList[0].shift);
            Assert.Equal(20, source.postCommentRange.endTime);
        }

        [Fact]
        public void FavoriteTreeEditsKeepOrderNamesAndFiles()
        {
            FavoriteList2 list = new FavoriteList2();
            FavoriteInfo a = new FavoriteInfo(list, "A", new PlayMediaInfo("a"), null) { favoriteId = "TCF1" };
            FavoriteInfo b = new FavoriteInfo(list, "B", new PlayMediaInfo("b"), null) { favoriteId = "TCF2" };
            FavoriteInfo c = new FavoriteInfo(list, "C", new PlayMediaInfo("c"), null) { favoriteId = "TCF3" };
            list.add(a);
            list.add(b);
            list.add(c);
            // Adding a second favorite named A returns -1, so a duplicate name is refused at the
            // top level.
            Assert.Equal(-1, list.add(new FavoriteInfo(list, "A", new PlayMediaInfo("x"), null)));
            Assert.True(list.isNameCheck("B"));
            // Passing b as the item being checked makes its own name B not count as taken, while
            // without it B is reported as in use.
            Assert.False(list.isNameCheck("B", b));

            // upItem(c, b) places c before b, so A, B, C becomes A, C, B. downItem(a, c) then
            // places a after c, giving C, A, B.
            list.upItem(c, b);
            Assert.Equal(new[] { a, c, b }, list.itemlist);
            list.downItem(a, c);
            Assert.Equal(new[] { c, a, b }, list.itemlist);

            list.topMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            FavoriteInfo folder = list.addFolder("F");
            // The inner favorite points at a real file so that removing the folder can be checked
            // to delete it.
            string file = TestUtil.write(TestUtil.newDir(), "f.xml", "x");
            FavoriteInfo inner = new FavoriteInfo(list, "In", new PlayMediaInfo("i"), null);
            inner.favoriteId = list.makeFavoriteId();
            inner.favoriteFileName = file;
            folder.add(inner);
            Assert.True(folder.isNameCheck("In"));
            Assert.Same(inner, list.getFavoriteInfo(inner.favoriteId));
            Assert.True(inner.isParentFolder(folder));

            inner.ngList.add(new DalvoDex.overlay.data.NGInfo { ngType = NGInfoType.id, text = "x" });
            inner.isPenaltyOutUsed = true;
            inner.graphViewOption = new DalvoDex.player.data.GraphViewOption { sumGraphColor = "cyan" };
            // Cloning the folder gives its child a new id, while the NG list, penalty and graph
            // settings are expected to be copied.
            FavoriteInfo copy = folder.clone();
            Assert.NotEqual(inner.favoriteId, copy.favorList[0].favoriteId);
            // 貼り付けた複製もNGリスト・ペナルティ外出し・グラフの設定を持つ
            Assert.Equal("x", copy.favorList[0].ngList.itemlist[0].text);
            Assert.True(copy.favorList[0].isPenaltyOutUsed);
            Assert.Equal("cyan", copy.favorList[0].graphViewOption.sumGraphColor);

            // cut takes c out of the top level; after it is added to the folder, it is a child of
            // the folder only.
            list.cut(c);
            folder.add(c);
            Assert.True(folder.isChild(c));
            Assert.False(list.isChild(c));

            // Removing the folder is expected to delete its children's files and to drop their ids
            // from lookup.
            list.remove(folder);
            Assert.False(File.Exists(file));
            Assert.Null(list.getFavoriteInfo(inner.favoriteId));
        }

        [Fact]
        public void OldFormatFavoritesAreImportedInTheNewFormat()
        {
            string startup = TestUtil.useStartupDir();
            string favDir = TestUtil.newDir();
            // The legacy file at version 5.2 holds TCF1 with a URL source and a back comment
            // shift, TCF2 with type 7, and folder F holding TCF3 with a DVD drive and one chapter.
            TestUtil.write(startup, "bookmark.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><bookmarklist version=\"5.2\">"
                + "<bookmark id=\"TCF1\" name=\"Old\" type=\"0\" filename=\"/m/a.mp4\" color=\"green\" registerDate=\"2024-01-02 03:04:05\">"
                + "<comment type=\"url\" commenturl=\"http://www.nicovideo.jp/watch/sm1\" commentcount=\"300\"><commentshift position=\"0\" mode=\"back\" shift=\"5\"/></comment></bookmark>"
                + "<bookmark id=\"TCF2\" name=\"Unknown\" type=\"7\" filename=\"/m/b.mp4\"/>"
                + "<folder name=\"F\"><bookmark id=\"TCF3\" name=\"Dvd\" type=\"1\" dvddrive=\"E:\"><chapter name=\"c1\" url=\"u\" target=\"yes\"/></bookmark></folder>"
                + "</bookmarklist>");
            FavoriteList2 old = new FavoriteList2();
            old.loadFromFile();
            // 種類の分からないお気に入りは読み飛ばされ、前のお気に入りが二重に入ることもない
            Assert.Equal(2, old.itemlist.Count);
            // The legacy list is imported into favDir, saved there, and then deleteFile removes
            // bookmark.xml from the startup folder.
            old.oldImport(favDir, true);
            old.saveToFile(favDir);
            old.deleteFile(startup);
            Assert.False(File.Exists(Path.Combine(startup, "bookmark.xml")));

            FavoriteList2 loaded = new FavoriteList2();
            loaded.loadFromFile(favDir);
            FavoriteInfo f1 = loaded.getFavoriteInfo("TCF1");
            f1.loadFromFile();
            Assert.Equal("green", f1.commentColor);
            // The old entry has no penalty attribute, yet the imported favorite is expected to
            // have penalty filtering turned on.
            Assert.True(f1.isPenaltyOutUsed);
            // The legacy mode back maps to CommentShiftMode.backShift.
            Assert.Equal(CommentShiftMode.backShift, f1.portalList[0].commentShiftList[0].mode);
            FavoriteInfo f3 = loaded.getFavoriteInfo("TCF3");
            f3.loadFromFile();
            Assert.Equal("c1", f3.playMediaInfo.trackList[0].TrackName);
        }

        [Fact]
        public void GroupsAreSavedLoadedAndImported()
        {
            string startup = TestUtil.useStartupDir();
            FavoriteList2 favorites = new FavoriteList2();
            FavoriteInfo f1 = new FavoriteInfo(favorites, "F1", new PlayMediaInfo("a"), null) { favoriteId = "TCF1" };
            FavoriteInfo f2 = new FavoriteInfo(favorites, "F2", new PlayMediaInfo("b"), null) { favoriteId = "TCF2" };
            favorites.add(f1);
            favorites.add(f2);
            // The group file refers to favorites only by id, and the loaded group is expected to
            // hold these same objects, so the favorite list is set up first.
            DalvoDexControl.initialize(new OptionInfo(), new IniFileInfo(), favorites, null);

            string groupDir = TestUtil.newDir();
            // The legacy group lists TCF2 before TCF1, and the loaded group must keep that order.
            TestUtil.write(startup, "grouplist.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><grouplist version=\"5.0\">"
                + "<group id=\"TCG1\" name=\"G1\"><favorite id=\"TCF2\"/><favorite id=\"TCF1\"/></group></grouplist>");
            ContinuousGroupList2 old = new ContinuousGroupList2(favorites);
            // Without a folder argument, loadFromFile reads grouplist.xml from the startup folder.
            TestUtil.inCommaCulture(old.loadFromFile);
            Assert.Single(old.groupList);
            old.oldImport(groupDir);
            old.saveToFile(groupDir);

            ContinuousGroupList2 loaded = new ContinuousGroupList2(favorites);
            TestUtil.inCommaCulture(() => loaded.loadFromFile(groupDir));
            ContinuousGroupInfo group = loaded.groupList[0];
            group.loadFromFile();
            Assert.Equal("G1", group.groupName);
            Assert.Equal(new[] { f2, f1 }, group.favoriteList);
            Assert.True(loaded.isGroupNameCheck("G1", null));
            Assert.False(loaded.isGroupNameCheck("G1", group));

            // TCF9 is not in the favorite list, so loading the group must throw rather than skip
            // the unknown id.
            File.WriteAllText(group.groupFileName, File.ReadAllText(group.groupFileName).Replace("TCF1", "TCF9"));
            Assert.ThrowsAny<Exception>(() => group.loadFromFile());
        }

        [Fact]
        public void HistoriesLoadFromTheIndexAndTheLegacyList()
        {
            string dir = TestUtil.newDir();
            DateTime start = new DateTime(2024, 1, 1, 12, 0, 0);
            RealiveHistory h2ch = history2ch(dir, start);
            Assert.True(h2ch.isLoad);
            // The end is start plus one hour, as history2ch wrote it; the NG entry and thread name
            // t come from the history file.
            Assert.Equal(start.AddHours(1), h2ch.endDate);
            Assert.Equal("abc", h2ch.ngList[0].text);
            Assert.Equal("t", h2ch.realiveInfo.liveMedia.thread);

            string json = TestUtil.write(dir, "tw.json", "[]");
            string tw = TestUtil.write(dir, "tw.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><history version=\"4.0\" id=\"H2\"><dalvodex id=\"R2\" name=\"Tw\" type=\"normal\">"
                + "<realive setdate=\"False\" date=\"2024/01/01 12:00:00\" isEndDate=\"False\"/><livemedia type=\"twitter\"><twitter hash=\"#tag\"/></livemedia></dalvodex>"
                + "<live start=\"2024/01/01 12:00:00\" end=\"2024/01/01 13:00:00\"/><filelist filetype=\"json\"><file index=\"1\" name=\"" + json + "\"/></filelist></history>");
            string live = TestUtil.write(dir, "live.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><packet/>");
            string jk = TestUtil.write(dir, "jk.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><history version=\"4.0\" id=\"H3\"><dalvodex id=\"R3\" name=\"Jk\" type=\"normal\">"
                + "<realive setdate=\"False\" date=\"2024/01/01 12:00:00\" isEndDate=\"False\"/><livemedia type=\"nicojk\"><niconico type=\"radio\" id=\"1\" no=\"2\" name=\"n\" videoId=\"v\" radikoId=\"TBS\"/></livemedia></dalvodex>"
                + "<live start=\"2024/01/01 12:00:00\" end=\"2024/01/01 13:00:00\"/><filelist filetype=\"xml\"><file index=\"1\" name=\"" + live + "\"/></filelist></history>");
            // H2 sits at the top level, and category C holds an empty category D and history H3.
            // So historyList has two entries, H2 and C, and historyCount also gives 2, the
            // histories H2 and H3. list["H3"] gives null because H3 is not at the top level.
            string index = TestUtil.write(dir, "index2.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><historylist version=\"4.0\">"
                + "<history id=\"H2\" name=\"Tw\" filename=\"" + tw + "\" type=\"normal\"/><category name=\"C\"><category name=\"D\"/>"
                + "<history id=\"H3\" name=\"Jk\" filename=\"" + jk + "\" type=\"normal\"/></category></historylist>");
            RealiveHistoryList2 list = new RealiveHistoryList2(new OptionInfo());
            TestUtil.inCommaCulture(() => list.loadFromFile4(index));
            Assert.Equal(2, list.historyList.Count);
            Assert.Equal(2, list.historyCount());
            RealiveHistory twitter = list["H2"];
            Assert.False(DalvoDex.overlay.utils.RealiveUtils.isErrorRealive(twitter));
            twitter.loadFromFile();
            Assert.Equal(LiveMediaEnum.twitter, twitter.realiveInfo.liveMedia.media);
            Assert.Equal("#tag", twitter.realiveInfo.liveMedia.HashTag);
            Assert.Equal("json", twitter.fileType);

            RealiveHistory category = list.historyList[1];
            Assert.Null(list["H3"]);
            Assert.True(category.isCategoryNameCheck("D"));
            category.addCategory("E");
            Assert.True(category.isCategoryNameCheck("E"));
            // childs[0] of C is category D, so the Jk history is childs[1], and the test expects
            // it there even after E is added.
            RealiveHistory jkHistory = category.childs[1];
            jkHistory.loadFromFile();
            Assert.Equal("TBS", ((DalvoDex.overlay.NicoLiveAPI.NicoRadioChannelListInfo)jkHistory.realiveInfo.liveMedia.channelListInfo).radikoId);
            // The clone must keep the radio channel with its radiko id and the realive id R3.
            RealiveHistory jkClone = jkHistory.clone();
            Assert.Equal("TBS", ((DalvoDex.overlay.NicoLiveAPI.NicoRadioChannelListInfo)jkClone.realiveInfo.liveMedia.channelListInfo).radikoId);
            Assert.Equal("R3", jkClone.realiveInfo.Id);

            // 記録を作り直すと実況ファイルが履歴のフォルダに写され、削除でフォルダごと消える
            OptionInfo option = new OptionInfo();
            option.overlayOption.liveCommentPath = TestUtil.newDir();
            DalvoDexControl.initialize(option, new IniFileInfo(), new FavoriteList2(), null);
            RealiveHistoryList2 recreateList = new RealiveHistoryList2(option);
            // recreate is expected to copy log1.dat to liveCommentPath/H1/log1.dat and point
            // fileList[0] there. Backslashes are turned into slashes only for the comparison.
            recreateList.recreate(h2ch);
            string copied = Path.Combine(option.overlayOption.liveCommentPath, "H1", "log1.dat");
            Assert.Equal(copied, h2ch.fileList[0].Replace('\\', '/'));
            Assert.True(File.Exists(copied));
            // The history is given the slash form of the copied path, which exists on this system,
            // and remove is expected to delete the whole H1 folder.
            h2ch.fileList[0] = copied;
            h2ch.remove();
            Assert.False(Directory.Exists(Path.GetDirectoryName(copied)));

            // The legacy list holds the history data inline in the index, not in a separate
            // history file, and uses board type open.
            string legacy = TestUtil.write(dir, "legacy.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><historylist version=\"4.0\"><category name=\"C\">"
                + "<history id=\"L1\"><dalvodex id=\"R1\" name=\"Legacy\"><realive setdate=\"False\" date=\"2024/01/01 12:00:00\"/>"
                + "<livemedia type=\"2ch\" boardtype=\"open\"><live2ch regexp=\"False\" threadname=\"t\" boardname=\"b\" boardurl=\"http://host/b/\"/></livemedia></dalvodex>"
                + "<live start=\"2024/01/01 12:00:00\" end=\"2024/01/01 13:00:00\"/><filelist filetype=\"dat\"><file index=\"1\" name=\"" + h2ch.historyFileName + "\"/></filelist></history>"
                + "</category></historylist>");
            // The legacy class RealiveHistoryList reads this layout, and the history is again
            // under the first category at childs[0].
            RealiveHistoryList legacyList = new RealiveHistoryList(new OptionInfo());
            TestUtil.inCommaCulture(() => legacyList.loadFromFile(legacy));
            RealiveHistory legacyHistory = legacyList.historyList[0].childs[0];
            Assert.Equal("Legacy", legacyHistory.realiveInfo.RealiveName);
            Assert.Equal(Board2chType.open, legacyHistory.realiveInfo.liveMedia.boardType);

            // 版数のない(版1の)一覧は新形式として読まず、旧形式の読み込みに回す
            RealiveHistoryList2 v1 = new RealiveHistoryList2(new OptionInfo());
            v1.loadFromFile4(TestUtil.write(dir, "v1.xml", File.ReadAllText(legacy).Replace(" version=\"4.0\"", "")));
            Assert.Empty(v1.historyList);
            Assert.True(v1.FileVersion < RealiveHistoryList2.newformat_version);
        }
    }
}
