/*
 * Modal dialog for editing one history entry's name and its own NG list. The constructor builds
 * the controls and copies the entry into them. Each list row shows the type, the text and whether
 * a regex is used, and keeps its NGInfo in Tag. Add, edit and delete change only the rows, and add
 * and edit go through NGBox. Only OK, once the name passes validate, writes the name and a list
 * rebuilt from the row Tags back into the same RealiveHistory, so Cancel leaves the entry
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Policy;

using DalvoDex.overlay.data;
using DalvoDex.player.data;
using DalvoDex.player.utils;

using Quarivex.lib.log;
using System.Collections.Generic;

namespace DalvoDex.player
{
    /// <summary>
    /// 実況履歴編集
    /// </summary>
    public class EditHistoryDlg : Form
    {
        private const string alart_title = "実況履歴編集";

        private const int cmb_index_appfixed = 0;
        private const int cmb_index_bothlefttop = 1;
        private const int cmb_index_bothrightbottom = 2;
        private const int cmb_index_topfixed = 3;
        private const int cmb_index_bottomfixed = 4;

        /// <summary>
        /// The entry being edited. It is read once at construction and written only by
        /// setHistoryInfo on OK.
        /// </summary>
        private RealiveHistory realiveHistory;

        private Button btnOk;
        private Button btnCancel;
        private FolderBrowserDialog folderBrowserDialog1;
        private TextBox txtRealiveName;
        private Label label2;
        private OpenFileDialog openFileDialog1;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private Button btnNGDelete;
        private Button btnNGEdit;
        private Button btnNGAdd;
        private ListView lstNGList;
        private Label label32;
        private ColumnHeader columnNGType;
        private ColumnHeader columnText;
        private ColumnHeader ColumnRegExp;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 実況履歴編集
        /// </summary>
        /// <param name="realiveHistory">実況履歴情報</param>
        public EditHistoryDlg(RealiveHistory realiveHistory)
        {
            this.InitializeComponent();
            this.realiveHistory = realiveHistory;
            // Runs after the field is set and the controls exist, since setHistoryDlg reads both.
            this.init();
        }

        private void init()
        {
            this.setHistoryDlg();
        }

        /// <summary>
        /// 本ダイアログのOKボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOkClick(object sender, EventArgs e)
        {
            // 入力値のチェック
            string msg = validate();
            if (msg != null)
            {
                MessageDlgUtil.ShowErrorMessage(this, msg, this.Text);
                // btnOk carries no DialogResult (Mono acts on it before this check), so the
                // dialog stays open; OK is set below once the input passes.
                this.DialogResult = DialogResult.None;
                return;
            }
            //入力情報取得
            this.setHistoryInfo();
            // Set only after setHistoryInfo has copied the input back, so a caller that sees OK
            // gets the updated entry.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// 入力値のチェック
        /// </summary>
        /// <returns>OKの場合はnull、NGの場合はエラーメッセージ</returns>
        private string validate()
        {
            // Whitespace-only names are rejected, and focus moves to the box so the user can fix
            // it. The name that is saved is not trimmed.
            if (this.txtRealiveName.Text.Trim().Length == 0)
            {
                this.txtRealiveName.Focus();
                return "実況名が設定されていません。";
            }
            return null;
        }

        /// <summary>
        /// 実況履歴情報からオプションダイアログの設定値を取得する
        /// </summary>
        private void setHistoryDlg()
        {
            this.txtRealiveName.Text = this.realiveHistory.realiveInfo.RealiveName;


            // Rows are rebuilt from realiveHistory.ngList in its order, and each row's Tag holds
            // that NGInfo itself, not a copy.
            this.lstNGList.Items.Clear();
            ListViewItem item;
            foreach (NGInfo ngInfo in realiveHistory.ngList)
            {
                item = null;
                switch (ngInfo.ngType)
                {
                    case NGInfoType.id:
                        item = this.lstNGList.Items.Add("id");
                        break;
                    case NGInfoType.comment:
                        item = this.lstNGList.Items.Add("comment");
                        break;

                }
                item.SubItems.Add(ngInfo.text);
                // The third column shows 使用 when the NGInfo is a regular expression and 未使用
                // otherwise.
                if (ngInfo.isRegExp)
                {
                    item.SubItems.Add("使用");
                }
                else
                {
                    item.SubItems.Add("未使用");
                }
                item.Tag = ngInfo;
            }


        }

        /// <summary>
        /// オプションダイアログの設定値から実況履歴情報を取得する
        /// </summary>
        private void setHistoryInfo()
        {
            // Replaces ngList with a new list in row order rather than editing the old one, so
            // rows deleted in the dialog simply drop out.
            this.realiveHistory.realiveInfo.RealiveName = this.txtRealiveName.Text;
            List<NGInfo> ngList = new List<NGInfo>();
            NGInfo ngInfo;
            foreach (ListViewItem item in lstNGList.Items)
            {
                ngInfo = (NGInfo)item.Tag;
                ngList.Add(ngInfo);
            }
            this.realiveHistory.ngList = ngList;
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

        private void EditHistoryDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.txtRealiveName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.label32 = new System.Windows.Forms.Label();
            this.btnNGDelete = new System.Windows.Forms.Button();
            this.btnNGEdit = new System.Windows.Forms.Button();
            this.btnNGAdd = new System.Windows.Forms.Button();
            this.lstNGList = new System.Windows.Forms.ListView();
            this.columnNGType = new System.Windows.Forms.ColumnHeader();
            this.columnText = new System.Windows.Forms.ColumnHeader();
            this.ColumnRegExp = new System.Windows.Forms.ColumnHeader();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(102, 384);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(109, 28);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.BtnOkClick);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(311, 384);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(103, 29);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // txtRealiveName
            // 
            this.txtRealiveName.Location = new System.Drawing.Point(79, 6);
            this.txtRealiveName.MaxLength = 100;
            this.txtRealiveName.Name = "txtRealiveName";
            this.txtRealiveName.Size = new System.Drawing.Size(440, 19);
            this.txtRealiveName.TabIndex = 15;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 14;
            this.label2.Text = "実況名";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Location = new System.Drawing.Point(16, 40);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(511, 323);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.label32);
            this.tabPage1.Controls.Add(this.btnNGDelete);
            this.tabPage1.Controls.Add(this.btnNGEdit);
            this.tabPage1.Controls.Add(this.btnNGAdd);
            this.tabPage1.Controls.Add(this.lstNGList);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(503, 297);
            this.tabPage1.TabIndex = 5;
            this.tabPage1.Text = "実況別NG設定";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // label32
            // 
            this.label32.AutoSize = true;
            this.label32.Location = new System.Drawing.Point(11, 15);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(105, 12);
            this.label32.TabIndex = 16;
            this.label32.Text = "実況別NG設定一覧";
            // 
            // btnNGDelete
            // 
            this.btnNGDelete.Location = new System.Drawing.Point(402, 129);
            this.btnNGDelete.Name = "btnNGDelete";
            this.btnNGDelete.Size = new System.Drawing.Size(90, 30);
            this.btnNGDelete.TabIndex = 15;
            this.btnNGDelete.Text = "削除";
            this.btnNGDelete.UseVisualStyleBackColor = true;
            this.btnNGDelete.Click += new System.EventHandler(this.btnNGDelete_Click);
            // 
            // btnNGEdit
            // 
            this.btnNGEdit.Location = new System.Drawing.Point(402, 84);
            this.btnNGEdit.Name = "btnNGEdit";
            this.btnNGEdit.Size = new System.Drawing.Size(90, 29);
            this.btnNGEdit.TabIndex = 14;
            this.btnNGEdit.Text = "編集";
            this.btnNGEdit.UseVisualStyleBackColor = true;
            this.btnNGEdit.Click += new System.EventHandler(this.btnNGEdit_Click);
            // 
            // btnNGAdd
            // 
            this.btnNGAdd.Location = new System.Drawing.Point(402, 39);
            this.btnNGAdd.Name = "btnNGAdd";
            this.btnNGAdd.Size = new System.Drawing.Size(90, 28);
            this.btnNGAdd.TabIndex = 13;
            this.btnNGAdd.Text = "追加";
            this.btnNGAdd.UseVisualStyleBackColor = true;
            this.btnNGAdd.Click += new System.EventHandler(this.btnNGAdd_Click);
            // 
            // lstNGList
            // 
            this.lstNGList.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.lstNGList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnNGType,
            this.columnText,
            this.ColumnRegExp});
            this.lstNGList.FullRowSelect = true;
            this.lstNGList.Location = new System.Drawing.Point(13, 39);
            this.lstNGList.Name = "lstNGList";
            this.lstNGList.Size = new System.Drawing.Size(373, 224);
            this.lstNGList.TabIndex = 12;
            this.lstNGList.UseCompatibleStateImageBehavior = false;
            this.lstNGList.View = System.Windows.Forms.View.Details;
            // 
            // columnNGType
            // 
            this.columnNGType.Text = "種別";
            this.columnNGType.Width = 80;
            // 
            // columnText
            // 
            this.columnText.Text = "設定内容";
            this.columnText.Width = 200;
            // 
            // ColumnRegExp
            // 
            this.ColumnRegExp.Text = "正規表現";
            this.ColumnRegExp.Width = 80;
            // 
            // EditHistoryDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(535, 430);
            this.Controls.Add(this.txtRealiveName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditHistoryDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = alart_title;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EditHistoryDlg_FormClosing);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Appends a row for a new NGInfo when NGBox returns OK; the box is given the current list
        /// view. A form shown with ShowDialog is not disposed when it closes, so the box is
        /// disposed explicitly after either result.
        /// </summary>
        private void btnNGAdd_Click(object sender, EventArgs e)
        {
            NGBox box = new NGBox(lstNGList);
            if (box.ShowDialog() == DialogResult.OK)
            {
                ListViewItem item = null;
                switch (box.ngInfo.ngType)
                {
                    case NGInfoType.id:
                        item = lstNGList.Items.Add("id");
                        break;
                    case NGInfoType.comment:
                        item = lstNGList.Items.Add("comment");
                        break;

                }
                item.SubItems.Add(box.ngInfo.text);
                if (box.ngInfo.isRegExp)
                {
                    item.SubItems.Add("使用");
                }
                else
                {
                    item.SubItems.Add("未使用");
                }
                item.Tag = box.ngInfo;
            }
            box.Dispose();


        }

        private void btnNGEdit_Click(object sender, EventArgs e)
        {
            // Exactly one row must be selected; no selection and several selections each show
            // their own message.
            if (lstNGList.SelectedItems.Count == 0)
            {
                MessageDlgUtil.ShowErrorMessage(this, "編集するNG情報を設定してください。", this.Text);
                return;
            }
            if (lstNGList.SelectedItems.Count > 1)
            {
                MessageDlgUtil.ShowErrorMessage(this, "編集するNG情報を一つだけ選択してください。", this.Text);
                return;
            }

            ListViewItem item = lstNGList.SelectedItems[0];
            NGInfo selectInfo = (NGInfo)item.Tag;
            //別インスタンスで戻ってくるようにする想定
            selectInfo = selectInfo.clone();
            NGBox box = new NGBox(lstNGList, selectInfo);
            if (box.ShowDialog() == DialogResult.OK)
            {

                // The row is rebuilt in place: the old sub-items are cleared, the type label is
                // reset, the text and regex columns are re-added, and Tag points at the NGInfo the
                // box returns. On Cancel the row and its original NGInfo stay as they were.
                item.SubItems.Clear();
                switch (box.ngInfo.ngType)
                {
                    case NGInfoType.id:
                        item.Text = "id";
                        break;
                    case NGInfoType.comment:
                        item.Text = "comment";
                        break;

                }
                item.SubItems.Add(box.ngInfo.text);
                if (box.ngInfo.isRegExp)
                {
                    item.SubItems.Add("使用");
                }
                else
                {
                    item.SubItems.Add("未使用");
                }
                item.Tag = box.ngInfo;
            }
            box.Dispose();
        }

        private void btnNGDelete_Click(object sender, EventArgs e)
        {
            if (lstNGList.SelectedItems.Count == 0)
            {
                MessageDlgUtil.ShowErrorMessage(this, "削除するNG情報を設定してください。", this.Text);
                return;
            }
            // Removing a row also drops it from SelectedItems, so index 0 always holds the next
            // selected row. The count is captured first because SelectedItems shrinks. Example:
            // with three rows selected, SelectedItems[0] is removed three times.
            int count = this.lstNGList.SelectedItems.Count;
            for (int i = 0; i < count; i++)
            {
                ListViewItem selectItem = lstNGList.SelectedItems[0];
                lstNGList.Items.Remove(selectItem);
            }

            // Only the rows change here; the entry's ngList is replaced only when OK is pressed.
            MessageDlgUtil.ShowInfoMessage("選択したNG情報を削除しました。", this.Text);
        }
    }
}
