namespace MD100Manager
{
    partial class Form6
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
            this.lblProduct = new System.Windows.Forms.Label();
            this.lblSoftVer = new System.Windows.Forms.Label();
            this.lblManagerVer = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblProduct
            // 
            this.lblProduct.AutoSize = true;
            this.lblProduct.Location = new System.Drawing.Point(14, 15);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Size = new System.Drawing.Size(107, 12);
            this.lblProduct.TabIndex = 0;
            this.lblProduct.Text = "MD100 マネージャー";
            // 
            // lblSoftVer
            // 
            this.lblSoftVer.AutoSize = true;
            this.lblSoftVer.Location = new System.Drawing.Point(14, 40);
            this.lblSoftVer.Name = "lblSoftVer";
            this.lblSoftVer.Size = new System.Drawing.Size(131, 12);
            this.lblSoftVer.TabIndex = 1;
            this.lblSoftVer.Text = "ソフトウェア バージョン：";
            // 
            // lblManagerVer
            // 
            this.lblManagerVer.AutoSize = true;
            this.lblManagerVer.Location = new System.Drawing.Point(14, 62);
            this.lblManagerVer.Name = "lblManagerVer";
            this.lblManagerVer.Size = new System.Drawing.Size(185, 12);
            this.lblManagerVer.TabIndex = 2;
            this.lblManagerVer.Text = "本体対応マネージャー バージョン：";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(217, 92);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // Form6
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(304, 127);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblManagerVer);
            this.Controls.Add(this.lblSoftVer);
            this.Controls.Add(this.lblProduct);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form6";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "バージョン情報";
            this.Load += new System.EventHandler(this.Form6_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblProduct;
        private System.Windows.Forms.Label lblSoftVer;
        private System.Windows.Forms.Label lblManagerVer;
        private System.Windows.Forms.Button btnOK;
    }
}
