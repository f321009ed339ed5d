namespace Album_FTP_Uploader
{
    public partial class NotifyIconInfoForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ProgressBar OrderProgressBar;
        private System.Windows.Forms.Label CompletedPercentageLabel;
        private System.Windows.Forms.Label OrderIDTextLabel;
        private System.Windows.Forms.Label OrderSizeTextLabel;
        private System.Windows.Forms.Label TransferProgressLabel;
        private System.Windows.Forms.Label OrderStatusTextLabel;
        private System.Windows.Forms.Label OrderStatusLabel;
        private System.Windows.Forms.Label OrderSizeLabel;
        private System.Windows.Forms.Label OrderIDLabel;

        private System.Windows.Forms.Button m_MinimizeBtn;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyIconInfoForm));
            this.OrderProgressBar = new System.Windows.Forms.ProgressBar();
            this.CompletedPercentageLabel = new System.Windows.Forms.Label();
            this.OrderIDTextLabel = new System.Windows.Forms.Label();
            this.OrderSizeTextLabel = new System.Windows.Forms.Label();
            this.TransferProgressLabel = new System.Windows.Forms.Label();
            this.OrderStatusTextLabel = new System.Windows.Forms.Label();
            this.OrderStatusLabel = new System.Windows.Forms.Label();
            this.OrderSizeLabel = new System.Windows.Forms.Label();
            this.OrderIDLabel = new System.Windows.Forms.Label();
            this.m_MinimizeBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // OrderProgressBar
            // 
            this.OrderProgressBar.Location = new System.Drawing.Point(7, 80);
            this.OrderProgressBar.Name = "OrderProgressBar";
            this.OrderProgressBar.Size = new System.Drawing.Size(188, 14);
            this.OrderProgressBar.TabIndex = 0;

            // CompletedPercentageLabel
            // 
            this.CompletedPercentageLabel.BackColor = System.Drawing.Color.Transparent;
            this.CompletedPercentageLabel.Location = new System.Drawing.Point(198, 80);
            this.CompletedPercentageLabel.Name = "CompletedPercentageLabel";
            this.CompletedPercentageLabel.Size = new System.Drawing.Size(41, 14);
            this.CompletedPercentageLabel.TabIndex = 1;
            // 
            // OrderIDTextLabel
            // 
            this.OrderIDTextLabel.AutoSize = true;
            this.OrderIDTextLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderIDTextLabel.Location = new System.Drawing.Point(7, 7);
            this.OrderIDTextLabel.Name = "OrderIDTextLabel";
            this.OrderIDTextLabel.Size = new System.Drawing.Size(53, 13);
            this.OrderIDTextLabel.TabIndex = 2;
            this.OrderIDTextLabel.Text = "Order ID :";
            // 
            // OrderSizeTextLabel
            // 
            this.OrderSizeTextLabel.AutoSize = true;
            this.OrderSizeTextLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderSizeTextLabel.Location = new System.Drawing.Point(7, 25);
            this.OrderSizeTextLabel.Name = "OrderSizeTextLabel";
            this.OrderSizeTextLabel.Size = new System.Drawing.Size(62, 13);
            this.OrderSizeTextLabel.TabIndex = 3;
            this.OrderSizeTextLabel.Text = "Order Size :";
            // 
            // TransferProgressLabel
            // 
            this.TransferProgressLabel.BackColor = System.Drawing.Color.Transparent;
            this.TransferProgressLabel.Location = new System.Drawing.Point(7, 64);
            this.TransferProgressLabel.Name = "TransferProgressLabel";
            this.TransferProgressLabel.Size = new System.Drawing.Size(232, 13);
            this.TransferProgressLabel.TabIndex = 4;
            // 
            // OrderStatusTextLabel
            // 
            this.OrderStatusTextLabel.AutoSize = true;
            this.OrderStatusTextLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderStatusTextLabel.Location = new System.Drawing.Point(7, 42);
            this.OrderStatusTextLabel.Name = "OrderStatusTextLabel";
            this.OrderStatusTextLabel.Size = new System.Drawing.Size(72, 13);
            this.OrderStatusTextLabel.TabIndex = 5;
            this.OrderStatusTextLabel.Text = "Order Status :";
            // 
            // OrderStatusLabel
            // 
            this.OrderStatusLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderStatusLabel.Location = new System.Drawing.Point(98, 42);
            this.OrderStatusLabel.Name = "OrderStatusLabel";
            this.OrderStatusLabel.Size = new System.Drawing.Size(122, 13);
            this.OrderStatusLabel.TabIndex = 9;
            this.OrderStatusLabel.Text = "NOT STARTED";
            // 
            // OrderSizeLabel
            // 
            this.OrderSizeLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderSizeLabel.Location = new System.Drawing.Point(98, 25);
            this.OrderSizeLabel.Name = "OrderSizeLabel";
            this.OrderSizeLabel.Size = new System.Drawing.Size(122, 13);
            this.OrderSizeLabel.TabIndex = 8;
            this.OrderSizeLabel.Text = "NOT STARTED";
            // 
            // OrderIDLabel
            // 
            this.OrderIDLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderIDLabel.Location = new System.Drawing.Point(98, 7);
            this.OrderIDLabel.Name = "OrderIDLabel";
            this.OrderIDLabel.Size = new System.Drawing.Size(122, 13);
            this.OrderIDLabel.TabIndex = 7;
            this.OrderIDLabel.Text = "NOT STARTED";
            // 
            // m_MinimizeBtn
            // 
            this.m_MinimizeBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_MinimizeBtn.BackgroundImage")));
            this.m_MinimizeBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.m_MinimizeBtn.Location = new System.Drawing.Point(229, 2);
            this.m_MinimizeBtn.Name = "m_MinimizeBtn";
            this.m_MinimizeBtn.Size = new System.Drawing.Size(20, 15);
            this.m_MinimizeBtn.TabIndex = 10;
            this.m_MinimizeBtn.UseVisualStyleBackColor = true;
            this.m_MinimizeBtn.Click += new System.EventHandler(this.m_MinimizeBtn_Click);
            // 
            // NotifyIconInfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(251, 102);
            this.Controls.Add(this.m_MinimizeBtn);
            this.Controls.Add(this.OrderStatusLabel);
            this.Controls.Add(this.OrderSizeLabel);
            this.Controls.Add(this.OrderIDLabel);
            this.Controls.Add(this.OrderStatusTextLabel);
            this.Controls.Add(this.TransferProgressLabel);
            this.Controls.Add(this.OrderSizeTextLabel);
            this.Controls.Add(this.OrderIDTextLabel);
            this.Controls.Add(this.CompletedPercentageLabel);
            this.Controls.Add(this.OrderProgressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "NotifyIconInfoForm";
            this.Opacity = 0D;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "NotifyIconInfoForm";
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.OnNotifyIconInfoFormShown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnNotifyIconInfoFormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        public int VisibilityTime
        {
            set
            {
                //To Avoid looping and deactivation of visibilityCheck thread
                if (value < 1)
                    value = 1;
                m_VisibilityTime = value;
            }
            get
            {
                return (m_VisibilityTime);
            }
        }
        public bool AutoShow
        {
            set
            {
                m_AutoShow = value;
            }
            get
            {
                return (m_AutoShow);
            }
        }
    }
}
