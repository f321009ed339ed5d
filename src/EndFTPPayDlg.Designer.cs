namespace Album_FTP_Uploader
{
    partial class EndFTPPayDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.PayMessageLabel = new System.Windows.Forms.Label();
            this.OrderIDTextLabel = new System.Windows.Forms.Label();
            this.OrderIDLabel = new System.Windows.Forms.Label();
            this.PayUrlLabel = new System.Windows.Forms.Label();
            this.PayButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // PayMessageLabel
            // 
            this.PayMessageLabel.Location = new System.Drawing.Point(12, 12);
            this.PayMessageLabel.Name = "PayMessageLabel";
            this.PayMessageLabel.Size = new System.Drawing.Size(360, 32);
            this.PayMessageLabel.TabIndex = 0;
            this.PayMessageLabel.Text = "Your order has been uploaded. Please pay for it so that the lab can print it.";
            // 
            // OrderIDTextLabel
            // 
            this.OrderIDTextLabel.Location = new System.Drawing.Point(12, 52);
            this.OrderIDTextLabel.Name = "OrderIDTextLabel";
            this.OrderIDTextLabel.Size = new System.Drawing.Size(73, 16);
            this.OrderIDTextLabel.TabIndex = 1;
            this.OrderIDTextLabel.Text = "Order ID:";
            // 
            // OrderIDLabel
            // 
            this.OrderIDLabel.Location = new System.Drawing.Point(91, 52);
            this.OrderIDLabel.Name = "OrderIDLabel";
            this.OrderIDLabel.Size = new System.Drawing.Size(281, 16);
            this.OrderIDLabel.TabIndex = 2;
            // 
            // PayUrlLabel
            // 
            this.PayUrlLabel.Location = new System.Drawing.Point(12, 76);
            this.PayUrlLabel.Name = "PayUrlLabel";
            this.PayUrlLabel.Size = new System.Drawing.Size(360, 32);
            this.PayUrlLabel.TabIndex = 3;
            // 
            // PayButton
            // 
            this.PayButton.Location = new System.Drawing.Point(12, 116);
            this.PayButton.Name = "PayButton";
            this.PayButton.Size = new System.Drawing.Size(176, 32);
            this.PayButton.TabIndex = 4;
            this.PayButton.Text = "Pay Now";
            this.PayButton.Click += new System.EventHandler(this.PayButton_Click);
            // 
            // CloseButton
            // 
            this.CloseButton.Location = new System.Drawing.Point(196, 116);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(176, 32);
            this.CloseButton.TabIndex = 5;
            this.CloseButton.Text = "Close";
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // EndFTPPayDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 160);
            this.Controls.Add(this.PayMessageLabel);
            this.Controls.Add(this.OrderIDTextLabel);
            this.Controls.Add(this.OrderIDLabel);
            this.Controls.Add(this.PayUrlLabel);
            this.Controls.Add(this.PayButton);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EndFTPPayDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pay for your order";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label PayMessageLabel;
        private System.Windows.Forms.Label OrderIDTextLabel;
        private System.Windows.Forms.Label OrderIDLabel;
        private System.Windows.Forms.Label PayUrlLabel;
        private System.Windows.Forms.Button PayButton;
        private System.Windows.Forms.Button CloseButton;
    }
}
