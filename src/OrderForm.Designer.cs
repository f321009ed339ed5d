namespace Album_FTP_Uploader
{
    partial class OrderForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OrderForm));
            this.StartUploadGBox = new System.Windows.Forms.GroupBox();
            this.AddOrderButton = new System.Windows.Forms.Button();
            this.SelectOrderButton = new System.Windows.Forms.Button();
            this.RemoveOrderButton = new System.Windows.Forms.Button();
            this.OrderQueueControlList = new System.Windows.Forms.ListView();
            this.OrderId = new System.Windows.Forms.ColumnHeader();
            this.OrderPath = new System.Windows.Forms.ColumnHeader();
            this.OrderStatus = new System.Windows.Forms.ColumnHeader();
            this.ShowFinishedOrdersCheckBox = new System.Windows.Forms.CheckBox();
            this.StartUploadGBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // StartUploadGBox
            // 
            this.StartUploadGBox.BackColor = System.Drawing.Color.Transparent;
            this.StartUploadGBox.Controls.Add(this.AddOrderButton);
            this.StartUploadGBox.Controls.Add(this.SelectOrderButton);
            this.StartUploadGBox.Controls.Add(this.RemoveOrderButton);
            this.StartUploadGBox.Location = new System.Drawing.Point(13, 168);
            this.StartUploadGBox.Name = "StartUploadGBox";
            this.StartUploadGBox.Size = new System.Drawing.Size(558, 48);
            this.StartUploadGBox.TabIndex = 16;
            this.StartUploadGBox.TabStop = false;
            // 
            // AddOrderButton
            // 
            this.AddOrderButton.BackColor = System.Drawing.Color.Gainsboro;
            this.AddOrderButton.Location = new System.Drawing.Point(6, 11);
            this.AddOrderButton.Name = "AddOrderButton";
            this.AddOrderButton.Size = new System.Drawing.Size(176, 32);
            this.AddOrderButton.TabIndex = 2;
            this.AddOrderButton.Text = "Add Order";
            this.AddOrderButton.UseVisualStyleBackColor = false;
            this.AddOrderButton.Click += new System.EventHandler(this.AddOrderButton_Click);
            // 
            // SelectOrderButton
            // 
            this.SelectOrderButton.BackColor = System.Drawing.Color.Gainsboro;
            this.SelectOrderButton.Location = new System.Drawing.Point(370, 11);
            this.SelectOrderButton.Name = "SelectOrderButton";
            this.SelectOrderButton.Size = new System.Drawing.Size(176, 32);
            this.SelectOrderButton.TabIndex = 1;
            this.SelectOrderButton.Text = "Select Order";
            this.SelectOrderButton.UseVisualStyleBackColor = false;
            this.SelectOrderButton.Click += new System.EventHandler(this.SelectOrderButton_Click);
            // 
            // RemoveOrderButton
            // 
            this.RemoveOrderButton.BackColor = System.Drawing.Color.Gainsboro;
            this.RemoveOrderButton.Location = new System.Drawing.Point(188, 11);
            this.RemoveOrderButton.Name = "RemoveOrderButton";
            this.RemoveOrderButton.Size = new System.Drawing.Size(176, 32);
            this.RemoveOrderButton.TabIndex = 1;
            this.RemoveOrderButton.Text = "Remove Order";
            this.RemoveOrderButton.UseVisualStyleBackColor = false;
            this.RemoveOrderButton.Click += new System.EventHandler(this.RemoveOrderButton_Click);
            // 
            // OrderQueueControlList
            // 
            this.OrderQueueControlList.AutoArrange = false;
            this.OrderQueueControlList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.OrderId,
            this.OrderPath,
            this.OrderStatus});
            this.OrderQueueControlList.Location = new System.Drawing.Point(12, 12);
            this.OrderQueueControlList.Name = "OrderQueueControlList";
            this.OrderQueueControlList.Size = new System.Drawing.Size(558, 127);
            this.OrderQueueControlList.TabIndex = 12;
            this.OrderQueueControlList.UseCompatibleStateImageBehavior = false;
            this.OrderQueueControlList.View = System.Windows.Forms.View.Details;
            // 
            // OrderId
            // 
            this.OrderId.Text = "OrderId";
            this.OrderId.Width = 117;
            // 
            // OrderPath
            // 
            this.OrderPath.Text = "Order Location";
            this.OrderPath.Width = 334;
            // 
            // OrderStatus
            // 
            this.OrderStatus.Text = "Status";
            this.OrderStatus.Width = 103;
            // 
            // ShowFinishedOrdersCheckBox
            // 
            this.ShowFinishedOrdersCheckBox.AutoSize = true;
            this.ShowFinishedOrdersCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.ShowFinishedOrdersCheckBox.Checked = true;
            this.ShowFinishedOrdersCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ShowFinishedOrdersCheckBox.Location = new System.Drawing.Point(12, 145);
            this.ShowFinishedOrdersCheckBox.Name = "ShowFinishedOrdersCheckBox";
            this.ShowFinishedOrdersCheckBox.Size = new System.Drawing.Size(124, 17);
            this.ShowFinishedOrdersCheckBox.TabIndex = 17;
            this.ShowFinishedOrdersCheckBox.Text = "Show finished orders";
            this.ShowFinishedOrdersCheckBox.UseVisualStyleBackColor = false;
            this.ShowFinishedOrdersCheckBox.CheckedChanged += new System.EventHandler(this.OnShowFinishedOrdersCheckChanged);
            // 
            // OrderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::Album_FTP_Uploader.Properties.Resources.Order_Form;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(585, 221);
            this.Controls.Add(this.ShowFinishedOrdersCheckBox);
            this.Controls.Add(this.StartUploadGBox);
            this.Controls.Add(this.OrderQueueControlList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "OrderForm";
            this.Text = "OrderForm";
            this.Load += new System.EventHandler(this.OrderForm_Load);
            this.StartUploadGBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox StartUploadGBox;
        private System.Windows.Forms.Button SelectOrderButton;
        private System.Windows.Forms.Button RemoveOrderButton;
        private System.Windows.Forms.ListView OrderQueueControlList;
        private System.Windows.Forms.ColumnHeader OrderId;
        private System.Windows.Forms.ColumnHeader OrderPath;
        private System.Windows.Forms.ColumnHeader OrderStatus;
        private System.Windows.Forms.Button AddOrderButton;
        private System.Windows.Forms.CheckBox ShowFinishedOrdersCheckBox;
    }
}
