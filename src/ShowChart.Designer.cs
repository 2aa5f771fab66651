namespace PowerMonitor
{
    partial class ShowChart
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip ChartMenu;
        private System.Windows.Forms.ToolStripMenuItem tsmiIsShowValue;
        private System.Windows.Forms.ToolStripMenuItem tsmiShowZeroY;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DataVisualization.Charting.Chart WaveRecChart;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.NumericUpDown numDispMaxCnt;
        private System.Windows.Forms.TextBox txtCurValue;
        private System.Windows.Forms.ToolStripMenuItem tsmiPreviousItem;
        private System.Windows.Forms.ToolStripMenuItem tsmiNextItem;
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label label10;
            System.Windows.Forms.Label label1;
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShowChart));
            this.ChartMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiIsShowValue = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiShowZeroY = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPreviousItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiNextItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtCurValue = new System.Windows.Forms.TextBox();
            this.numDispMaxCnt = new System.Windows.Forms.NumericUpDown();
            this.WaveRecChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            label10 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            this.ChartMenu.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDispMaxCnt)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.WaveRecChart)).BeginInit();
            this.SuspendLayout();
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.BackColor = System.Drawing.Color.LightBlue;
            label10.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            label10.Location = new System.Drawing.Point(12, 9);
            label10.Margin = new System.Windows.Forms.Padding(3, 9, 3, 3);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(70, 14);
            label10.TabIndex = 74;
            label10.Text = "数据点数:";
            // 
            // label1
            // 
            label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            label1.AutoSize = true;
            label1.BackColor = System.Drawing.Color.LightBlue;
            label1.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            label1.Location = new System.Drawing.Point(461, 9);
            label1.Margin = new System.Windows.Forms.Padding(3, 9, 116, 3);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(70, 14);
            label1.TabIndex = 75;
            label1.Text = "当前数值:";
            // 
            // ChartMenu
            // 
            this.ChartMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiIsShowValue,
            this.tsmiShowZeroY,
            this.tsmiPreviousItem,
            this.tsmiNextItem});
            this.ChartMenu.Name = "ChartMenu";
            this.ChartMenu.Size = new System.Drawing.Size(143, 92);
            // 
            // tsmiIsShowValue
            // 
            this.tsmiIsShowValue.CheckOnClick = true;
            this.tsmiIsShowValue.Name = "tsmiIsShowValue";
            this.tsmiIsShowValue.Size = new System.Drawing.Size(142, 22);
            this.tsmiIsShowValue.Text = "标示数据点";
            this.tsmiIsShowValue.Click += new System.EventHandler(this.tsmiIsShowValue_Click);
            // 
            // tsmiShowZeroY
            // 
            this.tsmiShowZeroY.CheckOnClick = true;
            this.tsmiShowZeroY.Name = "tsmiShowZeroY";
            this.tsmiShowZeroY.Size = new System.Drawing.Size(142, 22);
            this.tsmiShowZeroY.Text = "显示Y轴0坐标";
            this.tsmiShowZeroY.Click += new System.EventHandler(this.tsmiShowZeroY_Click);
            // 
            // tsmiPreviousItem
            // 
            this.tsmiPreviousItem.Image = global::PowerMonitor.Properties.Resources.backward;
            this.tsmiPreviousItem.Name = "tsmiPreviousItem";
            this.tsmiPreviousItem.Size = new System.Drawing.Size(142, 22);
            this.tsmiPreviousItem.Text = "上一个";
            this.tsmiPreviousItem.Click += new System.EventHandler(this.tsmiPreviousItem_Click);
            // 
            // tsmiNextItem
            // 
            this.tsmiNextItem.Image = global::PowerMonitor.Properties.Resources.forward;
            this.tsmiNextItem.Name = "tsmiNextItem";
            this.tsmiNextItem.Size = new System.Drawing.Size(142, 22);
            this.tsmiNextItem.Text = "下一个";
            this.tsmiNextItem.Click += new System.EventHandler(this.tsmiNextItem_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.txtCurValue);
            this.panel1.Controls.Add(label1);
            this.panel1.Controls.Add(label10);
            this.panel1.Controls.Add(this.numDispMaxCnt);
            this.panel1.Controls.Add(this.WaveRecChart);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(656, 392);
            this.panel1.TabIndex = 2;
            // 
            // txtCurValue
            // 
            this.txtCurValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCurValue.Location = new System.Drawing.Point(533, 6);
            this.txtCurValue.Margin = new System.Windows.Forms.Padding(3, 6, 20, 3);
            this.txtCurValue.Name = "txtCurValue";
            this.txtCurValue.Size = new System.Drawing.Size(103, 21);
            this.txtCurValue.TabIndex = 76;
            this.txtCurValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // numDispMaxCnt
            // 
            this.numDispMaxCnt.Location = new System.Drawing.Point(88, 6);
            this.numDispMaxCnt.Margin = new System.Windows.Forms.Padding(88, 6, 3, 3);
            this.numDispMaxCnt.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
            this.numDispMaxCnt.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numDispMaxCnt.Name = "numDispMaxCnt";
            this.numDispMaxCnt.Size = new System.Drawing.Size(84, 21);
            this.numDispMaxCnt.TabIndex = 73;
            this.numDispMaxCnt.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numDispMaxCnt.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // WaveRecChart
            // 
            this.WaveRecChart.BackColor = System.Drawing.Color.LightBlue;
            chartArea1.BackColor = System.Drawing.Color.LightYellow;
            chartArea1.Name = "ChartArea1";
            chartArea1.Position.Auto = false;
            chartArea1.Position.Height = 89F;
            chartArea1.Position.Width = 95F;
            chartArea1.Position.X = 2F;
            chartArea1.Position.Y = 8F;
            this.WaveRecChart.ChartAreas.Add(chartArea1);
            this.WaveRecChart.ContextMenuStrip = this.ChartMenu;
            this.WaveRecChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WaveRecChart.Location = new System.Drawing.Point(0, 0);
            this.WaveRecChart.Name = "WaveRecChart";
            this.WaveRecChart.Size = new System.Drawing.Size(656, 392);
            this.WaveRecChart.TabIndex = 2;
            this.WaveRecChart.Text = "chart1";
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            title1.ForeColor = System.Drawing.Color.Blue;
            title1.Name = "ValueTitle";
            title1.Text = "数值1";
            this.WaveRecChart.Titles.Add(title1);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 300;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ShowChart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(656, 392);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ShowChart";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "数据实时曲线";
            this.Load += new System.EventHandler(this.Chart_Load);
            this.ChartMenu.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDispMaxCnt)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.WaveRecChart)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
