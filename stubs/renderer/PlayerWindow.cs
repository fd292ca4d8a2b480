// Stand-in for the player's renderer (video playback and comment drawing), which is not rebuilt:
// a plain window that lists the loaded comments in vpos order (time, text, user, NG mark), lists a
// group's favourites, and has the post box and a refresh. Compiled into TCMediaPlayer.exe.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using DalvoDex.player.core;
using DalvoDex.player.data;
using DalvoDex.player.utils;

namespace DalvoDex.player
{
    public class PlayerWindow : Form
    {
        private List<FavoriteInfo> playList;
        private FavoriteInfo favoriteInfo;
        private List<MoviePortal> portalList = new List<MoviePortal>();
        private PenaltyOutLogic penaltyOutLogic;

        public ListBox lstFavorite = new ListBox();
        public ListView lstComment = new ListView();
        public TextBox txtMail = new TextBox();
        public TextBox txtComment = new TextBox();
        public Label lblStatus = new Label();

        public PlayerWindow(List<FavoriteInfo> playList, bool isGroup)
        {
            this.playList = playList;
            this.Text = "DalvoDex Player";
            PlayerInfo playerInfo = playList[0].playerInfo != null ? playList[0].playerInfo : MediaPlayerControl.getInstance().iniFileInfo.playerInfo;
            this.StartPosition = FormStartPosition.Manual;
            this.Bounds = new Rectangle(playerInfo.left, playerInfo.top, Math.Max(playerInfo.width, 480), Math.Max(playerInfo.height, 320));

            lstComment.View = View.Details;
            lstComment.FullRowSelect = true;
            lstComment.Dock = DockStyle.Fill;
            lstComment.Columns.Add("時間", 70);
            lstComment.Columns.Add("コメント", 260);
            lstComment.Columns.Add("ユーザ", 100);
            lstComment.Columns.Add("NG", 40);

            Panel postPanel = new Panel();
            postPanel.Dock = DockStyle.Bottom;
            postPanel.Height = 28;
            txtMail.SetBounds(2, 3, 70, 22);
            txtComment.SetBounds(76, 3, 240, 22);
            Button btnPost = new Button();
            btnPost.Text = "投稿";
            btnPost.SetBounds(320, 2, 50, 24);
            btnPost.Click += delegate { postComment(); };
            Button btnRefresh = new Button();
            btnRefresh.Text = "更新";
            btnRefresh.SetBounds(372, 2, 50, 24);
            btnRefresh.Click += delegate { refreshComment(); };
            lblStatus.SetBounds(426, 6, 200, 20);
            postPanel.Controls.AddRange(new Control[] { txtMail, txtComment, btnPost, btnRefresh, lblStatus });

            this.Controls.Add(lstComment);
            if (isGroup)
            {
                lstFavorite.Dock = DockStyle.Left;
                lstFavorite.Width = 140;
                foreach (FavoriteInfo info in playList)
                {
                    lstFavorite.Items.Add(info);
                }
                lstFavorite.SelectedIndexChanged += delegate { showFavorite((FavoriteInfo)lstFavorite.SelectedItem); };
                this.Controls.Add(lstFavorite);
            }
            this.Controls.Add(postPanel);
            this.Shown += delegate { showFavorite(playList[0]); };
        }

        /// <summary>
        /// お気に入りのコメントを読み込んで一覧にする
        /// </summary>
        public void showFavorite(FavoriteInfo favoriteInfo)
        {
            if (favoriteInfo == null || favoriteInfo == this.favoriteInfo)
            {
                return;
            }
            this.favoriteInfo = favoriteInfo;
            this.Text = "DalvoDex Player - " + favoriteInfo.favoriteName;
            penaltyOutLogic = new PenaltyOutLogic(favoriteInfo, MediaPlayerControl.getInstance().optionInfo);
            lstComment.Items.Clear();
            try
            {
                portalList = MediaPlayerMain.loadComments(favoriteInfo, this, penaltyOutLogic);
            }
            catch (Exception ex)
            {
                portalList = new List<MoviePortal>();
                lblStatus.Text = ex.Message;
                return;
            }
            List<nicoComment> comments = new List<nicoComment>();
            foreach (MoviePortal portal in portalList)
            {
                comments.AddRange(portal.beforeList);
            }
            addComments(comments);
        }

        private void addComments(List<nicoComment> comments)
        {
            comments.Sort(MoviePortal.comp_vpos);
            foreach (nicoComment comment in comments)
            {
                int sec = comment.vpos / 100;
                ListViewItem item = lstComment.Items.Add(string.Format("{0}:{1:00}", sec / 60, sec % 60));
                item.SubItems.Add(comment.comment);
                item.SubItems.Add(comment.user_id);
                item.SubItems.Add(comment.ngFlag ? "NG" : "");
                item.Tag = comment;
            }
        }

        /// <summary>
        /// 新着コメントを取得して、読み込み時と同じ設定・判定をして追加する
        /// </summary>
        public void refreshComment()
        {
            List<nicoComment> comments = new List<nicoComment>();
            foreach (MoviePortal portal in portalList)
            {
                portal.getNewComment(portal.commentGetCount);
                foreach (nicoComment comment in portal.updateList)
                {
                    comment.init(DalvoDexUtils.getCommentColor(portal.commentColor));
                    portal.shiftCommentVPos(comment);
                    MediaPlayerMain.checkComment(favoriteInfo, penaltyOutLogic, comment);
                    comments.Add(comment);
                }
            }
            addComments(comments);
            lblStatus.Text = "新着 " + comments.Count + " 件";
        }

        /// <summary>
        /// 最初のコメント取得元に投稿する(位置は選択中のコメント、なければ先頭)
        /// </summary>
        public void postComment()
        {
            if (portalList.Count == 0 || txtComment.Text.Length == 0)
            {
                return;
            }
            int vpos = 0;
            if (lstComment.SelectedItems.Count > 0)
            {
                vpos = ((nicoComment)lstComment.SelectedItems[0].Tag).vpos;
            }
            int status = portalList[0].PostComment(txtMail.Text, txtComment.Text, vpos);
            lblStatus.Text = status == 0 ? "投稿しました" : "投稿エラー(" + status + ")";
            if (status == 0)
            {
                txtComment.Text = "";
            }
        }
    }
}
