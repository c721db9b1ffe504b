namespace MD100Manager
{
    partial class Form3
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rdbCollationMode = new System.Windows.Forms.RadioButton();
            this.rdbReadMode = new System.Windows.Forms.RadioButton();
            this.chkDeleteCsv = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rdbCollationMode);
            this.groupBox1.Controls.Add(this.rdbReadMode);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(280, 72);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "起動時のモード";
            // 
            // rdbCollationMode
            // 
            this.rdbCollationMode.AutoSize = true;
            this.rdbCollationMode.Location = new System.Drawing.Point(16, 45);
            this.rdbCollationMode.Name = "rdbCollationMode";
            this.rdbCollationMode.Size = new System.Drawing.Size(83, 16);
            this.rdbCollationMode.TabIndex = 1;
            this.rdbCollationMode.Text = "照合モード";
            this.rdbCollationMode.UseVisualStyleBackColor = true;
            // 
            // rdbReadMode
            // 
            this.rdbReadMode.AutoSize = true;
            this.rdbReadMode.Checked = true;
            this.rdbReadMode.Location = new System.Drawing.Point(16, 22);
            this.rdbReadMode.Name = "rdbReadMode";
            this.rdbReadMode.Size = new System.Drawing.Size(107, 16);
            this.rdbReadMode.TabIndex = 0;
            this.rdbReadMode.TabStop = true;
            this.rdbReadMode.Text = "読み取りモード";
            this.rdbReadMode.UseVisualStyleBackColor = true;
            // 
            // chkDeleteCsv
            // 
            this.chkDeleteCsv.AutoSize = true;
            this.chkDeleteCsv.Location = new System.Drawing.Point(14, 96);
            this.chkDeleteCsv.Name = "chkDeleteCsv";
            this.chkDeleteCsv.Size = new System.Drawing.Size(238, 16);
            this.chkDeleteCsv.TabIndex = 1;
            this.chkDeleteCsv.Text = "削除予約データを _ERR.csv に出力する";
            this.chkDeleteCsv.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(136, 128);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(217, 128);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // Form3
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(304, 163);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkDeleteCsv);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form3";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ソフトの環境設定";
            this.Load += new System.EventHandler(this.Form3_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rdbCollationMode;
        private System.Windows.Forms.RadioButton rdbReadMode;
        private System.Windows.Forms.CheckBox chkDeleteCsv;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
