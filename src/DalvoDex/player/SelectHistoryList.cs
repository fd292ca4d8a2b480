using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalvoDex.player.utils;
using DalvoDex.player.data;
using DalvoDex.overlay.data;
using DalvoDex.overlay.utils;

namespace DalvoDex.player
{
    /// <summary>
    /// Modal dialog where the user checks exactly one history entry. After OK, selectHistory holds
    /// the choice, loaded from its file if it was not loaded yet.
    /// </summary>
    public class SelectHistoryList : Form
    {
        private const string ROOT_NODETEXT = "実況履歴";
        private RealiveHistoryList historyList;

        private IContainer components = null;
        private Panel panel1;
        private Label label1;
        private Panel panelBottom;
        private SplitContainer splitContainer1;
        private TreeView treeViewCategory;
        private TreeView treeViewHistory;
        private Button btnCancel;
        private Button btnOK;

        /// <summary>
        /// Holds the preselected entry when the dialog opens and the chosen entry after a
        /// successful OK. It stays unchanged on Cancel or when OK is rejected.
        /// </summary>
        public RealiveHistory selectHistory { get; set; }

        public SelectHistoryList(RealiveHistoryList historyList, RealiveHistory selectHistory)
        {
            InitializeComponent();

            this.historyList = historyList;
            this.selectHistory = selectHistory;

            // Must run after InitializeComponent, which creates the tree views that this fills.
            setCategoryTreeView();
        }

        private void setCategoryTreeView()
        {
            treeViewCategory.Nodes.Clear();

            TreeNode node;
            TreeNode rootNode;

            RealiveHistory history;

            rootNode = new TreeNode(ROOT_NODETEXT);

            // Only top-level category entries become nodes under the root. The other top-level
            // entries are listed when the root itself is selected.
            for (int i = 0; historyList != null && i < historyList.historyList.Count; i++)
            {
                history = historyList.historyList[i];

                if (history.dataType == RealiveDataType.category)
                {
                    node = new TreeNode(history.categoryName);
                    node.Tag = history;

                    rootNode.Nodes.Add(node);

                    setChildCategoryTreeView(history, node);

                    // The match is by reference, so the preselected entry's category must be the
                    // same instance that historyList holds.
                    if (selectHistory != null && selectHistory.category == history)
                    {
                        treeViewCategory.SelectedNode = node;
                    }
                }
            }

            treeViewCategory.Nodes.Add(rootNode);
            rootNode.Expand();

            // With no preselected category, the root is selected, so the top-level entries are the
            // ones offered.
            if (selectHistory == null || selectHistory.category == null)
            {
                treeViewCategory.SelectedNode = rootNode;
            }
        }

        private void setChildCategoryTreeView(RealiveHistory category, TreeNode folderNode)
        {
            TreeNode node;
            RealiveHistory history;

            for (int i = 0; category.childs != null && i < category.childs.Count; i++)
            {
                history = category.childs[i];

                if (history.dataType == RealiveDataType.category)
                {
                    node = new TreeNode(history.categoryName);
                    node.Tag = history;
                    folderNode.Nodes.Add(node);

                    setChildCategoryTreeView(history, node);

                    if (selectHistory != null && selectHistory.category == history)
                    {
                        treeViewCategory.SelectedNode = node;
                    }
                }
            }
        }

        /// <summary>
        /// Only the root node has no Tag, which is how it is told apart from category nodes.
        /// </summary>
        private void treeViewCategory_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag != null)
            {
                RealiveHistory history = (RealiveHistory)e.Node.Tag;
                setFavoriteListTreeView(history);
            }
            else
            {
                setRootFavoriteListTreeView();
            }
        }

        private void setRootFavoriteListTreeView()
        {
            treeViewHistory.Nodes.Clear();

            TreeNode node;
            RealiveHistory history;

            for (int i = 0; historyList != null && historyList.historyList != null && i < historyList.historyList.Count; i++)
            {
                history = historyList.historyList[i];

                // Lists only entries of type realive whose isRealive is false and that
                // RealiveUtils does not report as errors. Category entries never appear here.
                if (history.dataType == RealiveDataType.realive && !history.isRealive && !RealiveUtils.isErrorRealive(history))
                {
                    node = new TreeNode(history.realiveInfo.RealiveName);
                    node.Tag = history;

                    treeViewHistory.Nodes.Add(node);
                }
            }
        }

        private void setFavoriteListTreeView(RealiveHistory category)
        {
            treeViewHistory.Nodes.Clear();

            TreeNode node;
            RealiveHistory history;

            for (int i = 0; category.childs != null && i < category.childs.Count; i++)
            {
                history = category.childs[i];

                if (history.dataType == RealiveDataType.realive && !history.isRealive && !RealiveUtils.isErrorRealive(history))
                {
                    node = new TreeNode(history.realiveInfo.RealiveName);
                    node.Tag = history;

                    treeViewHistory.Nodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Checkbox state, not tree selection, decides the choice. Zero checked entries, or more
        /// than one, shows an error and keeps the dialog open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            RealiveHistory selectedHistory = null;
            int select = 0;

            foreach (TreeNode node in treeViewHistory.Nodes)
            {
                if (node.Checked)
                {
                    select++;

                    if (select > 1)
                    {
                        MessageDlgUtil.ShowErrorMessage(this, "複数選択することはできません。", Text);
                        DialogResult = DialogResult.None;
                        return;
                    }

                    selectedHistory = (RealiveHistory)node.Tag;
                }
            }

            if (selectedHistory != null)
            {
                selectHistory = selectedHistory;

                // Loading is lazy. Only entries not yet loaded that have a file name are read. An
                // entry without a file name is returned as it is.
                if (!selectHistory.isLoad && selectHistory.historyFileName != null)
                {
                    selectHistory.loadFromFile();
                }
            }
            else
            {
                MessageDlgUtil.ShowErrorMessage(this, "実況履歴を選択してください。", Text);
                DialogResult = DialogResult.None;
                return;
            }
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.label1 = new Label();
            this.panelBottom = new Panel();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.splitContainer1 = new SplitContainer();
            this.treeViewCategory = new TreeView();
            this.treeViewHistory = new TreeView();
            this.panel1.SuspendLayout();
            this.panelBottom.SuspendLayout();
            ((ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(603, 38);
            this.panel1.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(205, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "ロードする実況履歴を一つ選択してください";
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.btnCancel);
            this.panelBottom.Controls.Add(this.btnOK);
            this.panelBottom.Dock = DockStyle.Bottom;
            this.panelBottom.Location = new Point(0, 417);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new Size(603, 57);
            this.panelBottom.TabIndex = 5;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(345, 12);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(93, 33);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(154, 13);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(97, 32);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 38);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.treeViewCategory);
            this.splitContainer1.Panel2.Controls.Add(this.treeViewHistory);
            this.splitContainer1.Size = new Size(603, 379);
            this.splitContainer1.SplitterDistance = 220;
            this.splitContainer1.TabIndex = 6;
            // 
            // treeViewCategory
            // 
            this.treeViewCategory.Dock = DockStyle.Fill;
            this.treeViewCategory.HideSelection = false;
            this.treeViewCategory.Location = new Point(0, 0);
            this.treeViewCategory.Name = "treeViewCategory";
            this.treeViewCategory.Size = new Size(220, 379);
            this.treeViewCategory.TabIndex = 0;
            this.treeViewCategory.AfterSelect += new TreeViewEventHandler(this.treeViewCategory_AfterSelect);
            // 
            // treeViewHistory
            // 
            this.treeViewHistory.CheckBoxes = true;
            this.treeViewHistory.Dock = DockStyle.Fill;
            this.treeViewHistory.HideSelection = false;
            this.treeViewHistory.Location = new Point(0, 0);
            this.treeViewHistory.Name = "treeViewHistory";
            this.treeViewHistory.ShowLines = false;
            this.treeViewHistory.ShowRootLines = false;
            this.treeViewHistory.Size = new Size(379, 379);
            this.treeViewHistory.TabIndex = 0;
            // 
            // SelectHistoryList
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(603, 474);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.panel1);
            this.MaximizeBox = false;
            this.Name = "SelectHistoryList";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "実況履歴の選択";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelBottom.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
