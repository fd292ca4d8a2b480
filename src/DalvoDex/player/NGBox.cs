/*
 * Dialog that creates or edits one NG entry: an ID or comment text, optionally treated as a
 * regular expression. The one-argument constructor starts blank with ngInfo null, and the
 * two-argument one fills the controls from an existing entry through init. On OK, validate checks
 * the input against the rows of the passed list view. Only if that passes does setBoxInfo write
 * the controls into ngInfo, creating it when null, before the dialog closes with OK, so the caller
 * reads the result from ngInfo.
 */
using System;
using System.Windows.Forms;

using DalvoDex.overlay.data;
using DalvoDex.player.utils;

namespace DalvoDex.player
{
  /// <summary>
  /// 新規NG設定ダイアログクラス
  /// </summary>
  public partial class NGBox : Form
  {
    // NG情報
    public NGInfo ngInfo { get; set; }
    
    /// <summary>
    /// 新規NG設定時のコンストラクタ
    /// </summary>
    /// <param name="ngListView"></param>
    public NGBox(ListView ngListView)
    {
      InitializeComponent();

      this.ngListView = ngListView;

      // Null marks new-entry mode; validate and setBoxInfo both branch on it.
      ngInfo = null;
    }

    /// <summary>
    /// NG情報修正時のコンストラクタ
    /// </summary>
    /// <param name="ngListView"></param>
    /// <param name="ngInfo"></param>
    public NGBox(ListView ngListView, NGInfo ngInfo)
    {
      InitializeComponent();

      this.ngInfo = ngInfo;
      this.ngListView = ngListView;
      init();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void init()
    {
      // Requires ngInfo to be non-null. A type other than id or comment leaves the combo
      // unselected, which validate later rejects.
      switch (ngInfo.ngType)
      {
        case NGInfoType.id:
          cmbNGType.SelectedIndex = 0;
          break;
        case NGInfoType.comment:
          cmbNGType.SelectedIndex = 1;
          break;
      }
      txtNGText.Text = ngInfo.text;
      chkRegExp.Checked = ngInfo.isRegExp;
    }

    /// <summary>
    /// NGボックス設定情報を元に NGInfo を設定する
    /// </summary>
    public void setBoxInfo()
    {
      // In new-entry mode this is the first point where an NGInfo exists; in edit mode the object
      // passed to the constructor is changed in place.
      if (ngInfo == null)
        ngInfo = new NGInfo();

      switch (cmbNGType.SelectedIndex)
      {
        case 0:
          ngInfo.ngType = NGInfoType.id;
          break;
        case 1:
          ngInfo.ngType = NGInfoType.comment;
          break;
      }
      
      ngInfo.text = txtNGText.Text;

      ngInfo.isRegExp = chkRegExp.Checked;
    }

    /// <summary>
    /// 入力エラーチェック
    /// </summary>
    /// <returns>エラー内容、エラーなしの時は null</returns>
    public String validate()
    {
      String strErr = null;

      if (cmbNGType.SelectedIndex == -1)
      {
        strErr = "種別を指定してください。";
        return strErr;
      }

      // Text is required for comment entries and for any regex entry. An ID entry without regex
      // may be empty, so ID, "" and unchecked passes this check.
      if (cmbNGType.SelectedIndex == 1 || chkRegExp.Checked)
      {
        if (this.txtNGText.Text.Length == 0)
        {
          strErr = "設定内容を指定してください。";
          return strErr;
        }
      }

      // 重複チェック
      Boolean bOverlap = false;

      if (this.ngListView != null)
      {
        foreach (ListViewItem item in this.ngListView.Items)
        {
          NGInfo itemNGInfo = (NGInfo)item.Tag;

          // 修正中の自分自身(複製を渡されても、編集元の選択行)は対象外
          if (itemNGInfo == this.ngInfo || (this.ngInfo != null && item.Selected))
            continue;

          // Both cases count a row as a duplicate only when its type, exact text and regex flag
          // all match the controls; any other row moves on to the next item.
          switch (cmbNGType.SelectedIndex)
          {
            case 0:
              if ((itemNGInfo.ngType != NGInfoType.id) ||
                (!itemNGInfo.text.Equals(txtNGText.Text)) ||
                (itemNGInfo.isRegExp != chkRegExp.Checked))
                continue;
              bOverlap = true;
              break;
            case 1:
              if (itemNGInfo.ngType != NGInfoType.comment)
                continue;
              if ((itemNGInfo.text.Equals(txtNGText.Text)) &&
                  (itemNGInfo.isRegExp == chkRegExp.Checked))
                bOverlap = true;
              break;
          }
        }
      }

      if (bOverlap)
      {
        strErr = "このNG設定は既に登録されています。";
        return strErr;
      }

      return null;
    }

    // OKボタン
    private void btnOk_Click(object sender, EventArgs e)
    {
      // 入力チェック
      String strErr = validate();
      if (strErr != null)
      {
        MessageDlgUtil.ShowErrorMessage(this, strErr, this.Text);
        // None cancels the close that the button click would otherwise cause, keeping the dialog
        // open for correction.
        this.DialogResult = DialogResult.None;
        return;
      }

      // NG情報を設定
      setBoxInfo();

      this.DialogResult = DialogResult.OK;
      return;
    }
  }
}
