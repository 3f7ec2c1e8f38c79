namespace ELLATRA.WinService
{
    partial class frmRun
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRun));
            this.notifyEllatra = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.proSalonPOSServicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemStartSoftWare = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.timerBackup = new System.Windows.Forms.Timer(this.components);
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.timerBatchClose = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // notifyEllatra
            // 
            this.notifyEllatra.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyEllatra.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyEllatra.Icon")));
            this.notifyEllatra.Text = "ELLATRA Windows Service";
            this.notifyEllatra.Visible = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.proSalonPOSServicesToolStripMenuItem,
            this.toolStripMenuItemStartSoftWare,
            this.toolStripSeparator1,
            this.toolStripMenuItemExit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(189, 54);
            // 
            // proSalonPOSServicesToolStripMenuItem
            // 
            this.proSalonPOSServicesToolStripMenuItem.Name = "proSalonPOSServicesToolStripMenuItem";
            this.proSalonPOSServicesToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.proSalonPOSServicesToolStripMenuItem.Text = "ProSalonPOS Services";
            // 
            // toolStripMenuItemStartSoftWare
            // 
            this.toolStripMenuItemStartSoftWare.Name = "toolStripMenuItemStartSoftWare";
            this.toolStripMenuItemStartSoftWare.Size = new System.Drawing.Size(188, 22);
            this.toolStripMenuItemStartSoftWare.Text = "Start Software";
            this.toolStripMenuItemStartSoftWare.Click += new System.EventHandler(this.toolStripMenuItemStartSoftWare_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(185, 6);
            // 
            // toolStripMenuItemExit
            // 
            this.toolStripMenuItemExit.Name = "toolStripMenuItemExit";
            this.toolStripMenuItemExit.Size = new System.Drawing.Size(188, 22);
            this.toolStripMenuItemExit.Text = "Exit";
            this.toolStripMenuItemExit.Click += new System.EventHandler(this.toolStripMenuItemExit_Click);
            // 
            // timerBackup
            // 
            this.timerBackup.Interval = 1000;
            // 
            // picLogo
            // 
            this.picLogo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picLogo.Image = global::ELLATRA.WinService.Properties.Resources.logo_ELLATRA_Nail_Soft_100x59px;
            this.picLogo.Location = new System.Drawing.Point(0, 0);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(191, 83);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picLogo.TabIndex = 1;
            this.picLogo.TabStop = false;
            this.picLogo.Click += new System.EventHandler(this.picLogo_Click);
            // 
            // timerBatchClose
            // 
            this.timerBatchClose.Interval = 1000;
            this.timerBatchClose.Tick += new System.EventHandler(this.timerBatchClose_Tick);
            // 
            // frmRun
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(191, 83);
            this.ControlBox = false;
            this.Controls.Add(this.picLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "frmRun";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "ProSalonPOS";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frmRun_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NotifyIcon notifyEllatra;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemExit;
        private System.Windows.Forms.Timer timerBackup;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.ToolStripMenuItem proSalonPOSServicesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemStartSoftWare;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Timer timerBatchClose;
    }
}
