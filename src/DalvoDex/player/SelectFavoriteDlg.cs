/*
 * Modal dialog that lets the user pick one or more favorites from a FavoriteList2. The left tree
 * shows only folders, built recursively under a root node that has no Tag. Selecting a node fills
 * the right list with the favorite (non-folder) entries held directly in that folder, or with the
 * top-level favorites for the root. The select button checks that something is chosen and that
 * each chosen favorite's file exists, then fills selectFavoriteList and closes with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Security.Policy;

using DalvoDex.player.data;
using DalvoDex.player.utils;
using Quarivex.lib.log;
using System.Collections.Generic;

namespace DalvoDex.player
{
    /// <summary>
    /// お気に入りの選択
    /// </summary>
    public class SelectFavoriteDlg : Form
    {
        private const string ROOT_NODETEXT = "お気に入り";
        private const string NEW_FAVORITE = "新しいフォルダ";

        

        private FavoriteList2 favoriteList;

        /// <summary>
        /// Favorites chosen by the user. It is cleared and refilled on each select click, and it is
        /// complete only when the dialog closes with OK, because a missing file stops the fill part
        /// way.
        /// </summary>
        public List<FavoriteInfo> selectFavoriteList
        {
            get;
            set;
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView favorFolderTreeView;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.ListView lstFavorite;
        private System.Windows.Forms.ColumnHeader columnHeader1;

        public SelectFavoriteDlg(FavoriteList2 favoriteList)
        {
            this.InitializeComponent();
            this.favoriteList = favoriteList;
            this.selectFavoriteList = new List<FavoriteInfo>();
            // The list is stored before the tree is built, since the tree methods read it.
            this.setFavoriteFolderTreeView();
        }

        /// <summary>
        /// TreeViewノードを設定する
        /// </summary>
        private void setFavoriteFolderTreeView()
        {
            favorFolderTreeView.Nodes.Clear();
            System.Windows.Forms.TreeNode rootNode = new System.Windows.Forms.TreeNode(ROOT_NODETEXT);

            TreeNode node;
            FavoriteInfo fInfo;
            // A null favoriteList leaves only the root node. Only folder entries become tree
            // nodes, each tagged with its FavoriteInfo.
            for (int i = 0; favoriteList != null && i < favoriteList.itemlist.Count; i++)
            {
                fInfo = favoriteList.itemlist[i];
                if (fInfo.favoriteType == FavoriteType.folder)
                {
                    node = new System.Windows.Forms.TreeNode(fInfo.folderName);
                    node.Tag = fInfo;
                    rootNode.Nodes.Add(node);
                    // Recurses so that nested folders appear at any depth.
                    setFavoriteChildFolderTreeView(fInfo, node);
                }
            }


            favorFolderTreeView.Nodes.Add(rootNode);
            rootNode.Expand();
            // The root is selected at start, and favorFolderTreeView_AfterSelect recognises it by
            // its null Tag.
            favorFolderTreeView.SelectedNode = rootNode;
        }

        private void setFavoriteChildFolderTreeView(FavoriteInfo folderInfo, System.Windows.Forms.TreeNode folderNode)
        {
            System.Windows.Forms.TreeNode node;
            FavoriteInfo fInfo;
            // A null favorList means the folder has no subfolders.
            for (int i = 0; folderInfo.favorList != null && i < folderInfo.favorList.Count; i++)
            {
                fInfo = folderInfo.favorList[i];
                if (fInfo.favoriteType == FavoriteType.folder)
                {
                    node = new System.Windows.Forms.TreeNode(fInfo.folderName);
                    node.Tag = fInfo;
                    folderNode.Nodes.Add(node);
                    setFavoriteChildFolderTreeView(fInfo, node);
                }
            }
        }

        private void favorFolderTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Folder nodes carry their FavoriteInfo in Tag. The root has none, so the top-level
            // favorites are listed instead.
            if (e.Node.Tag != null)
            {
                FavoriteInfo folderInfo = (FavoriteInfo)e.Node.Tag;
                setFavoriteListTreeView(folderInfo);
            }
            else
            {
                this.setRootFavoriteListTreeView();
            }
        }

        private void setRootFavoriteListTreeView()
        {
            // Shows only favorite entries at the top level, not those inside folders. Each row's
            // Tag is the FavoriteInfo that btnSelect_Click reads.
            lstFavorite.Items.Clear();

            FavoriteInfo fInfo;
            for (int i = 0; favoriteList != null && i < favoriteList.itemlist.Count; i++)
            {
                fInfo = favoriteList.itemlist[i];
                if (fInfo.favoriteType == FavoriteType.favorite)
                {
                    ListViewItem item = lstFavorite.Items.Add(fInfo.favoriteName);
                    item.Tag = fInfo;
                }
            }
        }

        private void setFavoriteListTreeView(FavoriteInfo folderInfo)
        {
            // Lists only entries held directly in this folder; favorites in its subfolders are not
            // shown.
            lstFavorite.Items.Clear();

            FavoriteInfo fInfo;
            for (int i = 0; folderInfo.favorList != null && i < folderInfo.favorList.Count; i++)
            {
                fInfo = folderInfo.favorList[i];
                if (fInfo.favoriteType == FavoriteType.favorite)
                {
                    ListViewItem item = lstFavorite.Items.Add(fInfo.favoriteName);
                    item.Tag = fInfo;
                }
            }
        }

        void EditFavorist_Shown(object sender, EventArgs e)
        {
            Invalidate();
        }

        void btnSelect_Click(object sender, EventArgs e)
        {
            // The dialog closes with OK only after every check passes; the button carries no
            // DialogResult, which Mono would act on before the checks.
            if (lstFavorite.SelectedItems.Count == 0)
            {
                MessageDlgUtil.ShowErrorMessage(this, "お気に入りを選択してください。");
                this.DialogResult = System.Windows.Forms.DialogResult.None;
                return;
            }
            // Cleared first so that entries from an earlier click are not kept.
            this.selectFavoriteList.Clear();
            FavoriteInfo fInfo;
            foreach (ListViewItem item in lstFavorite.SelectedItems)
            {
                fInfo = (FavoriteInfo)item.Tag;
                // Each chosen favorite must have its file on disk. The first missing one shows its
                // name and keeps the dialog open. Example: with A and B selected and B's file
                // gone, A is added, then B stops the click and OK is not set.
                if (!File.Exists(fInfo.favoriteFileName))
                {
                    MessageDlgUtil.ShowErrorMessage(this, "お気に入り（名前：" + fInfo.favoriteName + "）は選択できません。");
                    this.DialogResult = System.Windows.Forms.DialogResult.None;
                    return;
                }
                this.selectFavoriteList.Add(fInfo);
            }
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.favorFolderTreeView = new System.Windows.Forms.TreeView();
            this.lstFavorite = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnSelect = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.favorFolderTreeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.lstFavorite);
            this.splitContainer1.Size = new System.Drawing.Size(732, 467);
            this.splitContainer1.SplitterDistance = 244;
            this.splitContainer1.TabIndex = 0;
            // 
            // favorFolderTreeView
            // 
            this.favorFolderTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.favorFolderTreeView.HideSelection = false;
            this.favorFolderTreeView.Location = new System.Drawing.Point(0, 0);
            this.favorFolderTreeView.Name = "favorFolderTreeView";
            this.favorFolderTreeView.Size = new System.Drawing.Size(244, 467);
            this.favorFolderTreeView.TabIndex = 0;
            this.favorFolderTreeView.AfterSelect += new TreeViewEventHandler(favorFolderTreeView_AfterSelect);
            // 
            // lstFavorite
            // 
            this.lstFavorite.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lstFavorite.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstFavorite.FullRowSelect = true;
            this.lstFavorite.Location = new System.Drawing.Point(0, 0);
            this.lstFavorite.Name = "lstFavorite";
            this.lstFavorite.Size = new System.Drawing.Size(484, 467);
            this.lstFavorite.TabIndex = 0;
            this.lstFavorite.UseCompatibleStateImageBehavior = false;
            this.lstFavorite.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "お気に入り名";
            this.columnHeader1.Width = 350;
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.btnClose);
            this.panelBottom.Controls.Add(this.btnSelect);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 467);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(732, 55);
            this.panelBottom.TabIndex = 1;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(400, 11);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(114, 32);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "閉じる";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new System.Drawing.Point(183, 11);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(115, 32);
            this.btnSelect.TabIndex = 0;
            this.btnSelect.Text = "選択";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);

            // 
            // SelectFavoriteDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(732, 522);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panelBottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectFavoriteDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "お気に入りの選択";
           
            this.Shown += new System.EventHandler(this.EditFavorist_Shown);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
