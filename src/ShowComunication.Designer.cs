namespace PowerMonitor
{
    partial class ShowComunication
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShowComunication));
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("设备列表", 1, 0);
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            this.ChlDevImgList = new System.Windows.Forms.ImageList(this.components);
            this.TxRxMsgMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiFrozenMsg = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiClearMsg = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvDevices = new System.Windows.Forms.TreeView();
            this.dgvComMsg = new System.Windows.Forms.DataGridView();
            this.SndRec = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SndRecTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Msg = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TxRxMsgMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvComMsg)).BeginInit();
            this.SuspendLayout();
            // 
            // ChlDevImgList
            // 
            this.ChlDevImgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ChlDevImgList.ImageStream")));
            this.ChlDevImgList.TransparentColor = System.Drawing.Color.Transparent;
            this.ChlDevImgList.Images.SetKeyName(0, "lamp_active.png");
            this.ChlDevImgList.Images.SetKeyName(1, "lamp_inactive.png");
            this.ChlDevImgList.Images.SetKeyName(2, "star1.png");
            this.ChlDevImgList.Images.SetKeyName(3, "star2.png");
            // 
            // TxRxMsgMenu
            // 
            this.TxRxMsgMenu.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.TxRxMsgMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiFrozenMsg,
            this.tsmiClearMsg});
            this.TxRxMsgMenu.Name = "TxRxMsgMenu";
            this.TxRxMsgMenu.Size = new System.Drawing.Size(133, 64);
            // 
            // tsmiFrozenMsg
            // 
            this.tsmiFrozenMsg.Image = global::PowerMonitor.Properties.Resources._lock;
            this.tsmiFrozenMsg.Name = "tsmiFrozenMsg";
            this.tsmiFrozenMsg.Size = new System.Drawing.Size(132, 30);
            this.tsmiFrozenMsg.Tag = "1";
            this.tsmiFrozenMsg.Text = "冻结报文";
            this.tsmiFrozenMsg.Click += new System.EventHandler(this.tsmiFrozenMsg_Click);
            // 
            // tsmiClearMsg
            // 
            this.tsmiClearMsg.Image = global::PowerMonitor.Properties.Resources.png133_126;
            this.tsmiClearMsg.Name = "tsmiClearMsg";
            this.tsmiClearMsg.Size = new System.Drawing.Size(132, 30);
            this.tsmiClearMsg.Text = "清空显示";
            this.tsmiClearMsg.Click += new System.EventHandler(this.tsmiClearMsg_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 50;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tvDevices);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.dgvComMsg);
            this.splitContainer1.Size = new System.Drawing.Size(769, 460);
            this.splitContainer1.SplitterDistance = 139;
            this.splitContainer1.SplitterWidth = 2;
            this.splitContainer1.TabIndex = 0;
            // 
            // tvDevices
            // 
            this.tvDevices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvDevices.HideSelection = false;
            this.tvDevices.ImageIndex = 3;
            this.tvDevices.ImageList = this.ChlDevImgList;
            this.tvDevices.Location = new System.Drawing.Point(0, 0);
            this.tvDevices.Name = "tvDevices";
            treeNode1.ImageIndex = 1;
            treeNode1.Name = "SysDevList";
            treeNode1.SelectedImageIndex = 0;
            treeNode1.Text = "设备列表";
            this.tvDevices.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
            this.tvDevices.SelectedImageIndex = 2;
            this.tvDevices.Size = new System.Drawing.Size(139, 460);
            this.tvDevices.TabIndex = 1;
            this.tvDevices.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvDevices_AfterSelect);
            // 
            // dgvComMsg
            // 
            this.dgvComMsg.AllowUserToDeleteRows = false;
            this.dgvComMsg.AllowUserToResizeRows = false;
            this.dgvComMsg.BackgroundColor = System.Drawing.Color.LightYellow;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.dgvComMsg.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvComMsg.ColumnHeadersHeight = 25;
            this.dgvComMsg.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvComMsg.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SndRec,
            this.SndRecTime,
            this.Msg});
            this.dgvComMsg.ContextMenuStrip = this.TxRxMsgMenu;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvComMsg.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvComMsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvComMsg.GridColor = System.Drawing.SystemColors.MenuHighlight;
            this.dgvComMsg.Location = new System.Drawing.Point(0, 0);
            this.dgvComMsg.Margin = new System.Windows.Forms.Padding(0);
            this.dgvComMsg.Name = "dgvComMsg";
            this.dgvComMsg.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvComMsg.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvComMsg.RowHeadersWidth = 40;
            this.dgvComMsg.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.Color.Blue;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.Color.White;
            this.dgvComMsg.RowsDefaultCellStyle = dataGridViewCellStyle4;
            this.dgvComMsg.RowTemplate.Height = 23;
            this.dgvComMsg.Size = new System.Drawing.Size(628, 460);
            this.dgvComMsg.TabIndex = 5;
            this.dgvComMsg.Tag = "1";
            this.dgvComMsg.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.dgvComMsg_RowPostPaint);
            // 
            // SndRec
            // 
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.SndRec.DefaultCellStyle = dataGridViewCellStyle5;
            this.SndRec.HeaderText = "发送/接收";
            this.SndRec.Name = "SndRec";
            this.SndRec.ReadOnly = true;
            this.SndRec.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.SndRec.Width = 80;
            // 
            // SndRecTime
            // 
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.SndRecTime.DefaultCellStyle = dataGridViewCellStyle6;
            this.SndRecTime.HeaderText = "时  间";
            this.SndRecTime.Name = "SndRecTime";
            this.SndRecTime.ReadOnly = true;
            this.SndRecTime.Width = 120;
            // 
            // Msg
            // 
            this.Msg.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.Msg.DefaultCellStyle = dataGridViewCellStyle7;
            this.Msg.HeaderText = "收发内容";
            this.Msg.Name = "Msg";
            // 
            // ShowComunication
            // 
            this.AutoHidePortion = 0.3D;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Snow;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(769, 460);
            this.Controls.Add(this.splitContainer1);
            this.DockAreas = ((WeifenLuo.WinFormsUI.Docking.DockAreas)((((((WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft)
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight)
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop)
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom)
            | WeifenLuo.WinFormsUI.Docking.DockAreas.Document)));
            this.HideOnClose = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ShowComunication";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockBottomAutoHide;
            this.Text = "显示收发报文";
            this.Activated += new System.EventHandler(this.ShowComunication_Activated);
            this.Load += new System.EventHandler(this.ShowComunication_Load);
            this.TxRxMsgMenu.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvComMsg)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ImageList ChlDevImgList;
        private System.Windows.Forms.TreeView tvDevices;
        private System.Windows.Forms.DataGridView dgvComMsg;
        private System.Windows.Forms.DataGridViewTextBoxColumn SndRec;
        private System.Windows.Forms.DataGridViewTextBoxColumn SndRecTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn Msg;
        private System.Windows.Forms.ContextMenuStrip TxRxMsgMenu;
        private System.Windows.Forms.ToolStripMenuItem tsmiFrozenMsg;
        private System.Windows.Forms.ToolStripMenuItem tsmiClearMsg;
        private System.Windows.Forms.Timer timer1;
    }
}
