namespace DalvoDex.player
{
	partial class NGBox 
	{
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

    #region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
    private void InitializeComponent()
    {
      this.chkRegExp = new System.Windows.Forms.CheckBox();
      this.txtNGText = new System.Windows.Forms.TextBox();
      this.label34 = new System.Windows.Forms.Label();
      this.cmbNGType = new System.Windows.Forms.ComboBox();
      this.label33 = new System.Windows.Forms.Label();
      this.btnOk = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // chkRegExp
      // 
      this.chkRegExp.AutoSize = true;
      this.chkRegExp.Location = new System.Drawing.Point(14, 66);
      this.chkRegExp.Name = "chkRegExp";
      this.chkRegExp.Size = new System.Drawing.Size(124, 16);
      this.chkRegExp.TabIndex = 9;
      this.chkRegExp.Text = "正規表現を使用する";
      this.chkRegExp.UseVisualStyleBackColor = true;
      // 
      // txtNGText
      // 
      this.txtNGText.Location = new System.Drawing.Point(85, 41);
      this.txtNGText.MaxLength = 100;
      this.txtNGText.Name = "txtNGText";
      this.txtNGText.Size = new System.Drawing.Size(198, 19);
      this.txtNGText.TabIndex = 8;
      // 
      // label34
      // 
      this.label34.AutoSize = true;
      this.label34.Location = new System.Drawing.Point(12, 44);
      this.label34.Name = "label34";
      this.label34.Size = new System.Drawing.Size(53, 12);
      this.label34.TabIndex = 7;
      this.label34.Text = "設定内容";
      // 
      // cmbNGType
      // 
      this.cmbNGType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbNGType.FormattingEnabled = true;
      this.cmbNGType.Items.AddRange(new object[] {
            "ID",
            "コメント"});
      this.cmbNGType.Location = new System.Drawing.Point(85, 12);
      this.cmbNGType.Name = "cmbNGType";
      this.cmbNGType.Size = new System.Drawing.Size(198, 20);
      this.cmbNGType.TabIndex = 6;
      // 
      // label33
      // 
      this.label33.AutoSize = true;
      this.label33.Location = new System.Drawing.Point(12, 14);
      this.label33.Name = "label33";
      this.label33.Size = new System.Drawing.Size(29, 12);
      this.label33.TabIndex = 5;
      this.label33.Text = "種別";
      // 
      // btnOk
      // 
      this.btnOk.Location = new System.Drawing.Point(43, 88);
      this.btnOk.Name = "btnOk";
      this.btnOk.Size = new System.Drawing.Size(95, 27);
      this.btnOk.TabIndex = 10;
      this.btnOk.Text = "OK";
      this.btnOk.UseVisualStyleBackColor = true;
      this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(160, 88);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(95, 27);
      this.btnCancel.TabIndex = 11;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // NGBox
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(310, 128);
      this.ControlBox = false;
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOk);
      this.Controls.Add(this.chkRegExp);
      this.Controls.Add(this.txtNGText);
      this.Controls.Add(this.label34);
      this.Controls.Add(this.cmbNGType);
      this.Controls.Add(this.label33);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "NGBox";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "NG設定";
      this.ResumeLayout(false);
      this.PerformLayout();

		}
    #endregion
    private System.Windows.Forms.ListView ngListView;
    private System.Windows.Forms.CheckBox chkRegExp;
    private System.Windows.Forms.TextBox txtNGText;
    private System.Windows.Forms.Label label34;
    private System.Windows.Forms.ComboBox cmbNGType;
    private System.Windows.Forms.Label label33;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
  }
}
