/*
 * Drives the main program end to end: loadOldFormatStartup writes an ini file and old-format
 * favorite and group lists into a fresh startup folder and calls DalvoDexForm.loadData, and each
 * test then builds the form or a dialog and checks menus, play limits, dialog input checks and TCP
 * messages from a player. Modal dialogs and message boxes are answered by UiScript steps, and the
 * tests compare the message texts UiScript collects; run wraps this around ShowDialog. Work that
 * arrives through the form's message loop, such as the handling of player messages, is waited for
 * with pumpUntil. State set up by loadData is reached through DalvoDexControl.getInstance().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using DalvoDex.overlay.data;
using DalvoDex.player;
using DalvoDex.player.data;
using DalvoDex.player.message;
using DalvoDex.player.utils;

namespace DalvoDex.Tests
{
    /// <summary>本体: 読み込み、メニュー、再生の制限、ダイアログ、プレイヤーからのメッセージ</summary>
    public class MainProgramTests
    {
        /// <summary>
        /// Written into the ini file as the main program's port, so the player messages in the
        /// second test are sent to this number; PlayerTests uses its own pair of ports.
        /// </summary>
        internal const int mainPort = 36011;

        /// <summary>旧形式のお気に入り・グループを置いた起動フォルダで本体のデータを読み込む</summary>
        static string loadOldFormatStartup()
        {
            string dir = TestUtil.useStartupDir();
            // The [main] values place the form, checked as left 5 and width 500, and [port] gives
            // the main and player ports; the player port 37011 is the one the second test uses as
            // the source of every message.
            TestUtil.write(dir, "TCPlayer.ini", "[main]\nleft=5\ntop=6\nwidth=500\nheight=400\n[port]\nmain=" + mainPort + "\nplayer=37011\n");
            // Old1 sits at top level with a comment URL and Old2 inside folder F, which the first
            // test expects as the first two entries of the favorite menu.
            TestUtil.write(dir, "bookmark.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><bookmarklist version=\"5.2\">"
                + "<bookmark id=\"TCF1\" name=\"Old1\" type=\"0\" filename=\"/m/a.mp4\"><comment type=\"url\" commenturl=\"http://www.nicovideo.jp/watch/sm9\"/></bookmark>"
                + "<folder name=\"F\"><bookmark id=\"TCF2\" name=\"Old2\" type=\"0\" filename=\"/m/b.mp4\"/></folder></bookmarklist>");
            // The group refers to both favorites only by their ids TCF1 and TCF2.
            TestUtil.write(dir, "grouplist.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><grouplist version=\"5.0\">"
                + "<group id=\"TCG1\" name=\"G1\"><favorite id=\"TCF1\"/><favorite id=\"TCF2\"/></group></grouplist>");
            // Reads the files written above; the first test shows that bookmark.xml is moved out
            // of the startup folder into the default favorite folder and grouplist.xml into the
            // default group folder.
            DalvoDexForm.loadData();
            return dir;
        }

        static void pumpUntil(Func<bool> condition)
        {
            // Pumps for at most 200 rounds of 25 ms, about five seconds; on timeout it returns
            // quietly and the assertion after the call reports the failure.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                // Without DoEvents nothing posted to this thread's message loop would run while
                // the test waits.
                Application.DoEvents();
                Thread.Sleep(25);
            }
        }

        [Fact]
        public void StartImportsOldFilesAndBuildsTheMenusThatPlayWithinTheLimits()
        {
            string dir = loadOldFormatStartup();
            DalvoDexControl control = DalvoDexControl.getInstance();
            Assert.False(File.Exists(Path.Combine(dir, "bookmark.xml")));
            Assert.True(File.Exists(DalvoDexUtils.getDefaultFavoritePath() + "/bookmark.xml"));
            Assert.True(File.Exists(DalvoDexUtils.getDefaultGroupPath() + "/grouplist.xml"));
            // No history files were written, so the imported state holds no live histories.
            Assert.Equal(0, control.realiveHistoryList.historyCount());

            // The form takes its position and size from the [main] section of the ini file.
            DalvoDexForm form = new DalvoDexForm();
            Assert.Equal(5, form.Left);
            Assert.Equal(500, form.Width);
            // The favorite list owns this top menu item and the form hosts the very same object,
            // which is why Contains and the Assert.Same checks below compare objects, not texts.
            ToolStripMenuItem favorites = control.favoriteList.topMenuItem;
            Assert.Contains(favorites, form.menuStrip.Items.Cast<ToolStripItem>());
            Assert.Equal("Old1", favorites.DropDownItems[0].Text);
            // Index 1 is folder F as a submenu, with Old2 at its index 0.
            ToolStripMenuItem folder = (ToolStripMenuItem)favorites.DropDownItems[1];
            Assert.Equal("F", folder.Text);
            FavoriteInfo old2 = control.favoriteList.getFavoriteInfo("TCF2");
            Assert.Same(old2.menuItem, folder.DropDownItems[0]);
            ContinuousGroupInfo group = control.groupList.groupList[0];
            Assert.Same(group.menuItem, control.groupList.topMenuItem.DropDownItems[0]);

            // ライセンスも体験期間もない: お気に入り2つが再生中なら3つ目は断られ、グループも断られる
            FavoriteInfo old1 = control.favoriteList.getFavoriteInfo("TCF1");
            // Two favorite-type entries added by hand fill the limit for favorites, so the clicks
            // below are refused without any player process running; their favorites are unrelated
            // to Old1.
            control.playerProcessList.processList.Add(new PlayerProcessInfo(new FavoriteInfo("a")) { procType = PlayerProcessTypeEnum.favorite });
            control.playerProcessList.processList.Add(new PlayerProcessInfo(new FavoriteInfo("b")) { procType = PlayerProcessTypeEnum.favorite });
            // The first step clicks the favorite and the second the group; both clicks are refused
            // with the same text, so two equal messages are expected.
            UiScript ui = new UiScript(() => old1.menuItem.PerformClick(), () => group.menuItem.PerformClick());
            pumpUntil(() => ui.messages.Count == 2);
            Assert.Equal(new[] { "これ以上プレイヤーを起動できません。", "これ以上プレイヤーを起動できません。" }, ui.messages);
            // The click loaded the favorite's file even though playing was refused, so isLoad is
            // true while isPlaying stays false.
            Assert.True(old1.isLoad);
            Assert.False(old1.isPlaying);

            // 枠が空いていてもプレイヤーの実行ファイルがなければ起動できない
            control.playerProcessList.processList.Clear();
            // Called on the form directly rather than through the menu; the failure to start comes
            // back as a single message.
            ui = new UiScript(() => form.playFavorite(old1));
            pumpUntil(() => ui.messages.Count == 1);
            Assert.Equal(new[] { "プレイヤーを起動できませんでした。" }, ui.messages);
            form.Dispose();
        }

        [Fact]
        public void PlayerMessagesFreeReloadAndAddFavorites()
        {
            string dir = loadOldFormatStartup();
            DalvoDexControl control = DalvoDexControl.getInstance();
            DalvoDexForm form = new DalvoDexForm();
            form.Show();
            FavoriteInfo old1 = control.favoriteList.getFavoriteInfo("TCF1");
            old1.loadFromFile();
            // Old1 is marked playing by hand and a process entry is registered on port 37011, the
            // port every message below names as its source.
            old1.isPlaying = true;
            control.playerProcessList.processList.Add(new PlayerProcessInfo(old1) { procType = PlayerProcessTypeEnum.favorite, tcpPort = 37011 });

            // The main program matches the end message's port to the process entry, removes the
            // entry and clears isPlaying on its favorite.
            new PlayerEndMessage(37011).sendTcp(mainPort);
            pumpUntil(() => control.playerProcessList.processList.Count == 0);
            Assert.False(old1.isPlaying);

            // Renames Old1 only inside its saved file; the menu text changes once the modify
            // message, which names the id and the file, has been handled.
            File.WriteAllText(old1.favoriteFileName, File.ReadAllText(old1.favoriteFileName).Replace("name=\"Old1\"", "name=\"Renamed\""));
            new FavoriteModifyMessage(37011) { favoriteId = "TCF1", fileName = old1.favoriteFileName }.sendTcp(mainPort);
            pumpUntil(() => old1.menuItem.Text == "Renamed");

            // TCF9 is saved into the default favorite folder first so that the file named by the
            // add message exists.
            FavoriteInfo added = new FavoriteInfo(control.favoriteList, "Added", new PlayMediaInfo("/m/c.mp4"), "white") { favoriteId = "TCF9" };
            added.saveToFile(DalvoDexUtils.getDefaultFavoritePath());
            new FavoriteAddMessage(37011) { favoriteId = "TCF9", favoriteName = "Added", fileName = added.favoriteFileName }.sendTcp(mainPort);
            pumpUntil(() => control.favoriteList.getFavoriteInfo("TCF9") != null);
            // The new favorite goes to the end of the top menu: index 0 is Old1, 1 is folder F and
            // 2 is Added.
            Assert.Equal("Added", control.favoriteList.topMenuItem.DropDownItems[2].Text);

            // Created with no steps, only to collect the message box that the error message brings
            // up.
            UiScript ui = new UiScript();
            new PlayerErrorMessage(37011).sendTcp(mainPort);
            pumpUntil(() => ui.messages.Count == 1);
            Assert.Equal("プレイヤーでエラーが発生しました。", ui.messages[0]);

            // Closing the form writes its position back to the ini file in the startup folder,
            // which GetPrivateProfileInt reads back.
            form.Left = 77;
            form.Close();
            Assert.Equal(77, WinApiUtils.GetPrivateProfileInt("main", "left", 0, Path.Combine(dir, "TCPlayer.ini")));
        }

        static T find<T>(Control parent, string name) where T : Control
        {
            // Searches the whole control tree and casts the first match; a missing name throws on
            // the index and a wrong type throws on the cast.
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>ダイアログを開き、手順を実行して結果を返す(エラーのメッセージはmessagesに)</summary>
        static DialogResult run(Form dlg, List<string> messages, params Action[] steps)
        {
            // UiScript is created before ShowDialog, which blocks until the dialog closes, so the
            // steps are scheduled beforehand and run while the dialog is open.
            UiScript ui = new UiScript(steps);
            DialogResult result = dlg.ShowDialog();
            // Messages are appended, so a caller reusing one list sees the texts of several
            // dialogs in order.
            messages.AddRange(ui.messages);
            return result;
        }

        [Fact]
        public void SelectFavoriteRefusesAnEmptyChoiceAndAMissingFile()
        {
            loadOldFormatStartup();
            DalvoDexControl control = DalvoDexControl.getInstance();
            FavoriteInfo old1 = control.favoriteList.getFavoriteInfo("TCF1");
            List<string> messages = new List<string>();
            SelectFavoriteDlg dlg = new SelectFavoriteDlg(control.favoriteList);
            // The first click has nothing selected and is refused with a message; the second
            // selects row 0, Old1, and closes the dialog with OK.
            Assert.Equal(DialogResult.OK, run(dlg, messages,
                () => find<Button>(dlg, "btnSelect").PerformClick(),
                () => { find<ListView>(dlg, "lstFavorite").Items[0].Selected = true; find<Button>(dlg, "btnSelect").PerformClick(); }));
            Assert.Equal(new[] { "お気に入りを選択してください。" }, messages);
            Assert.Same(old1, Assert.Single(dlg.selectFavoriteList));

            // With Old1's file deleted, choosing it is refused with a message naming it and
            // closing gives Cancel; the new text is messages[1] because the list is shared with
            // the first run.
            File.Delete(old1.favoriteFileName);
            dlg = new SelectFavoriteDlg(control.favoriteList);
            Assert.Equal(DialogResult.Cancel, run(dlg, messages,
                () => { find<ListView>(dlg, "lstFavorite").Items[0].Selected = true; find<Button>(dlg, "btnSelect").PerformClick(); },
                () => dlg.Close()));
            Assert.Equal("お気に入り（名前：Old1）は選択できません。", messages[1]);
        }

        [Fact]
        public void HistoryIsChosenEditedAndPlayedAsATemporaryFavorite()
        {
            string dir = loadOldFormatStartup();
            // Built by hand with two histories from loadHistory, so both carry the history id H1.
            RealiveHistoryList2 histories = new RealiveHistoryList2(new OptionInfo());
            RealiveHistory first = PortalTests.loadHistory(TestUtil.newDir(), "2ch", "dat", "a.dat", "n<><>2024/01/01(月) 12:00:05.00 ID:ab<>body<>\n");
            RealiveHistory second = PortalTests.loadHistory(TestUtil.newDir(), "nicojk", "xml", "l.xml", "<?xml version=\"1.0\"?><packet/>");
            histories.historyList.Add(first);
            histories.historyList.Add(second);

            List<string> messages = new List<string>();
            SelectHistoryList select = new SelectHistoryList(histories, null);
            TreeView tree = find<TreeView>(select, "treeViewHistory");
            Button ok = find<Button>(select, "btnOK");
            // Steps: OK with nothing checked, OK with both checked, then the second unchecked and
            // OK; the first two are refused and the third closes the dialog with the first history
            // selected.
            Assert.Equal(DialogResult.OK, run(select, messages,
                () => ok.PerformClick(),
                () => { tree.Nodes[0].Checked = true; tree.Nodes[1].Checked = true; ok.PerformClick(); },
                () => { tree.Nodes[1].Checked = false; ok.PerformClick(); }));
            Assert.Equal(new[] { "実況履歴を選択してください。", "複数選択することはできません。" }, messages);
            Assert.Same(first, select.selectHistory);
            // 実況履歴の一覧がなくても開ける
            SelectHistoryList none = new SelectHistoryList(null, null);
            // Shown modeless because no steps are needed, then closed right after the tree is
            // checked.
            none.Show();
            Assert.Empty(find<TreeView>(none, "treeViewHistory").Nodes);
            none.Close();

            // The loaded history already has two NG entries from loadHistory, id bad and the
            // regular expression sp.m, so this id ab entry is row 2, the one edited below.
            first.ngList.Add(new NGInfo { ngType = NGInfoType.id, text = "ab" });
            messages.Clear();
            EditHistoryDlg edit = new EditHistoryDlg(first);
            NGBox box = null;
            // Steps in order: a name of only a space is refused, the NG box is opened, type 1 with
            // no text is refused, type 0 with text ab is refused as a duplicate of row 2, the box
            // is closed, row 2 is opened and saved unchanged, and a real name is saved with OK.
            Assert.Equal(DialogResult.OK, run(edit, messages,
                () => { find<TextBox>(edit, "txtRealiveName").Text = " "; find<Button>(edit, "btnOk").PerformClick(); },
                () => find<Button>(edit, "btnNGAdd").PerformClick(),
                () => { box = (NGBox)Application.OpenForms["NGBox"]; find<ComboBox>(box, "cmbNGType").SelectedIndex = 1; find<Button>(box, "btnOk").PerformClick(); },
                () => { find<ComboBox>(box, "cmbNGType").SelectedIndex = 0; find<TextBox>(box, "txtNGText").Text = "ab"; find<Button>(box, "btnOk").PerformClick(); },
                () => box.Close(),
                () => { find<ListView>(edit, "lstNGList").Items[2].Selected = true; find<Button>(edit, "btnNGEdit").PerformClick(); },
                () => find<Button>((NGBox)Application.OpenForms["NGBox"], "btnOk").PerformClick(),
                () => { find<TextBox>(edit, "txtRealiveName").Text = "Edited"; find<Button>(edit, "btnOk").PerformClick(); }));
            // 変えずにOKした編集は「登録済み」にならない
            Assert.Equal(new[] { "実況名が設定されていません。", "設定内容を指定してください。", "このNG設定は既に登録されています。" }, messages);
            Assert.Equal("Edited", first.realiveInfo.RealiveName);
            // The refused and cancelled NG input and the unchanged edit leave the count at three.
            Assert.Equal(3, first.ngList.Count);

            DalvoDexForm form = new DalvoDexForm();
            UiScript ui = new UiScript();
            // playHistory returns false and shows one message, but the temporary favorite it
            // wrote, the only file in the startup folder's tmp directory, is read back below.
            Assert.False(form.playHistory(first));
            pumpUntil(() => ui.messages.Count == 1);
            string[] tmp = Directory.GetFiles(Path.Combine(dir, "tmp"));
            FavoriteInfo saved = new FavoriteInfo(Assert.Single(tmp));
            saved.loadFromFile();
            Assert.Equal("Edited", saved.favoriteName);
            // The saved portal keeps the history's id and its first log file.
            Assert.Equal("H1", saved.portalList[0].realiveHistory.historyId);
            Assert.Equal(first.fileList[0], saved.portalList[0].realiveHistory.fileList[0]);
            form.Dispose();
        }
    }
}
