namespace MD100Manager
{
    partial class Form4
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
            this.rdbConvertSave = new System.Windows.Forms.RadioButton();
            this.rdbCsvRead = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.numKeyColumn = new System.Windows.Forms.NumericUpDown();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numKeyColumn)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rdbConvertSave);
            this.groupBox1.Controls.Add(this.rdbCsvRead);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(320, 72);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "変換方法";
            // 
            // rdbConvertSave
            // 
            this.rdbConvertSave.AutoSize = true;
            this.rdbConvertSave.Location = new System.Drawing.Point(16, 45);
            this.rdbConvertSave.Name = "rdbConvertSave";
            this.rdbConvertSave.Size = new System.Drawing.Size(263, 16);
            this.rdbConvertSave.TabIndex = 1;
            this.rdbConvertSave.Text = "変換して保存（読み込みと照合DB作成を一度に行う）";
            this.rdbConvertSave.UseVisualStyleBackColor = true;
            // 
            // rdbCsvRead
            // 
            this.rdbCsvRead.AutoSize = true;
            this.rdbCsvRead.Checked = true;
            this.rdbCsvRead.Location = new System.Drawing.Point(16, 22);
            this.rdbCsvRead.Name = "rdbCsvRead";
            this.rdbCsvRead.Size = new System.Drawing.Size(227, 16);
            this.rdbCsvRead.TabIndex = 0;
            this.rdbCsvRead.TabStop = true;
            this.rdbCsvRead.Text = "CSV読み込み（読み込んで内容を確認する）";
            this.rdbCsvRead.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 99);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(173, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "ピッキングデータのキー列番号：";
            // 
            // numKeyColumn
            // 
            this.numKeyColumn.Location = new System.Drawing.Point(212, 96);
            this.numKeyColumn.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numKeyColumn.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numKeyColumn.Name = "numKeyColumn";
            this.numKeyColumn.Size = new System.Drawing.Size(60, 19);
            this.numKeyColumn.TabIndex = 2;
            this.numKeyColumn.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(176, 132);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(257, 132);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // Form4
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(344, 167);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.numKeyColumn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form4";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "変換設定";
            this.Load += new System.EventHandler(this.Form4_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numKeyColumn)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rdbConvertSave;
        private System.Windows.Forms.RadioButton rdbCsvRead;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numKeyColumn;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
