namespace PowerMonitor.Upgrade
{
    partial class Upgrader
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtVesion = new System.Windows.Forms.TextBox();
            this.txtVesionInfo = new System.Windows.Forms.TextBox();
            this.btnUpgrade = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.txtLastVersion = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(42, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "当前版本:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(42, 64);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 12);
            this.label2.TabIndex = 1;
            this.label2.Text = "版本信息:";
            // 
            // txtVesion
            // 
            this.txtVesion.BackColor = System.Drawing.Color.PeachPuff;
            this.txtVesion.Location = new System.Drawing.Point(105, 25);
            this.txtVesion.Name = "txtVesion";
            this.txtVesion.ReadOnly = true;
            this.txtVesion.Size = new System.Drawing.Size(138, 21);
            this.txtVesion.TabIndex = 2;
            // 
            // txtVesionInfo
            // 
            this.txtVesionInfo.BackColor = System.Drawing.Color.PeachPuff;
            this.txtVesionInfo.Location = new System.Drawing.Point(105, 59);
            this.txtVesionInfo.Name = "txtVesionInfo";
            this.txtVesionInfo.ReadOnly = true;
            this.txtVesionInfo.Size = new System.Drawing.Size(138, 21);
            this.txtVesionInfo.TabIndex = 2;
            // 
            // btnUpgrade
            // 
            this.btnUpgrade.BackColor = System.Drawing.Color.PaleGreen;
            this.btnUpgrade.Location = new System.Drawing.Point(169, 130);
            this.btnUpgrade.Name = "btnUpgrade";
            this.btnUpgrade.Size = new System.Drawing.Size(74, 24);
            this.btnUpgrade.TabIndex = 3;
            this.btnUpgrade.Text = "升级";
            this.btnUpgrade.UseVisualStyleBackColor = false;
            this.btnUpgrade.Click += new System.EventHandler(this.btnUpgrade_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(42, 101);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 12);
            this.label3.TabIndex = 0;
            this.label3.Text = "最新版本:";
            // 
            // txtLastVersion
            // 
            this.txtLastVersion.BackColor = System.Drawing.Color.PeachPuff;
            this.txtLastVersion.Location = new System.Drawing.Point(105, 95);
            this.txtLastVersion.Name = "txtLastVersion";
            this.txtLastVersion.ReadOnly = true;
            this.txtLastVersion.Size = new System.Drawing.Size(138, 21);
            this.txtLastVersion.TabIndex = 2;
            // 
            // Upgrader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.PowderBlue;
            this.ClientSize = new System.Drawing.Size(321, 176);
            this.Controls.Add(this.btnUpgrade);
            this.Controls.Add(this.txtVesionInfo);
            this.Controls.Add(this.txtLastVersion);
            this.Controls.Add(this.txtVesion);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.Name = "Upgrade";
            this.Text = "软件版本信息";
            this.Load += new System.EventHandler(this.Upgrade_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtVesion;
        private System.Windows.Forms.TextBox txtVesionInfo;
        private System.Windows.Forms.Button btnUpgrade;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtLastVersion;
    }
}
