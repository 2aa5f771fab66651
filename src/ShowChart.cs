/*
 * Plots one data item of one device as a live line chart, taking a sample on each tick of timer1.
 * Chart_Load builds the single series and sets the X axis to 0..numDispMaxCnt. The previous/next
 * menu handlers move itemId and set bChangeItem. On the next tick timer1_Tick rebuilds the series
 * if that flag is set, then calls RealTimeDataShow, which appends the current value and trims the
 * visible window. chlId, devId and itemId locate the item in AppMain.ChlList; pointIndex is the X
 * counter shared by the load, rebuild and sampling code.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PowerMonitor.BaseCtrl;
using System.Windows.Forms.DataVisualization.Charting;

namespace PowerMonitor
{
    public partial class ShowChart : Form
    {
        /// <summary>
        /// chlId and devId locate the device in AppMain.ChlList; itemId picks which of its data
        /// items is plotted and is moved by the previous/next menu items.
        /// </summary>
        private int chlId, devId, itemId;
        /// <summary>
        /// Only its isConnected and isWorking flags are read; the plotted values come from the
        /// ChlList lookup.
        /// </summary>
        private BaseDevice CurDev = null;
        private ShowChart()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Count of samples added since the series was last built; the Nth sample is plotted at X =
        /// N.
        /// </summary>
        private int pointIndex = 0;
        private bool bChangeItem = false;

        /// <summary>
        /// The ids are stored here and read later, when Chart_Load runs as the form loads.
        /// </summary>
        public ShowChart(BaseDevice curdev, int chl, int dev, int item)
        {
            CurDev = curdev;
            chlId = chl;
            devId = dev;
            itemId = item;
            InitializeComponent();
        }


        private void Chart_Load(object sender, EventArgs e)
        {
            // The initial view of 1..100 matches the default numDispMaxCnt value of 100.
            WaveRecChart.ChartAreas[0].AxisX.ScaleView.Zoom(1, 100);
            WaveRecChart.ChartAreas[0].CursorX.IsUserSelectionEnabled = true;

            #region 操作滚动条
            //设定将X轴设成可伸缩放大的格式，这样可以用滚动条来查看波形图，非常方便  
            WaveRecChart.ChartAreas[0].AxisX.ScaleView.Zoomable = true;
            //滚动条显示在图表区域内部  
            WaveRecChart.ChartAreas[0].AxisX.ScrollBar.IsPositionedInside = true;
            //设定滚动条的宽度  
            WaveRecChart.ChartAreas[0].AxisX.ScrollBar.Size = 15;
            //设定滚动条的按钮的风格，下面代码是指显示全部按钮  
            WaveRecChart.ChartAreas[0].AxisX.ScrollBar.ButtonStyle = ScrollBarButtonStyles.All;
            //小步滚动量自动计算  
            WaveRecChart.ChartAreas[0].AxisX.ScaleView.SmallScrollSize = Double.NaN;
            //设定小步滚动的最小量  
            WaveRecChart.ChartAreas[0].AxisX.ScaleView.SmallScrollMinSize = 10;
            #endregion

            // The Y axis fits the data range instead of starting at 0; tsmiShowZeroY switches
            // this.
            WaveRecChart.ChartAreas[0].AxisY.IsStartedFromZero = false;

            WaveRecChart.Series.Clear();
            WaveRecChart.ResetAutoValues();

            Series wave1 = new Series();
            wave1.Color = Color.Green;
            wave1.ChartType = SeriesChartType.FastLine;
            wave1.BorderWidth = 3;
            wave1.MarkerColor = Color.Red;
            wave1.MarkerStyle = MarkerStyle.Circle;
            wave1.IsValueShownAsLabel = true;
            wave1.Name = "曲线1";

            // Clears any zoom so that the 0..numDispMaxCnt range set below is what is shown.
            WaveRecChart.ChartAreas[0].AxisX.ScaleView.ZoomReset();
            pointIndex = 0;
            WaveRecChart.ChartAreas[0].AxisX.Minimum = 0;
            WaveRecChart.ChartAreas[0].AxisX.Maximum = (int)numDispMaxCnt.Value;
            WaveRecChart.Series.Add(wave1);
            // MaxNum becomes the device's item count; with a single item there is nothing to
            // switch to, so both navigation entries are disabled.
            MaxNum = AppMain.ChlList[chlId].GetDevByIndex(devId).GetDataItemCnt();
            if (MaxNum == 1)
            {
                tsmiNextItem.Enabled = false;
                tsmiPreviousItem.Enabled = false;
            }
            WaveRecChart.Titles[0].Text = AppMain.ChlList[chlId].GetDevByIndex(devId).GetDataItem(itemId).strName;
        }


        private void timer1_Tick(object sender, EventArgs e)
        {
            // The menu handlers only set this flag. The chart is rebuilt here, before the next
            // sample, so the old item's points never mix with the new item's. Keep this setup in
            // step with Chart_Load; the line type follows the 标示数据点 menu item.
            if (bChangeItem)
            {
                bChangeItem = false;
                WaveRecChart.Series.Clear();
                WaveRecChart.ResetAutoValues();

                Series wave1 = new Series();

                wave1.Color = Color.Green;
                // Unlike Chart_Load, the rebuild reads the menu check, so the line type survives
                // an item change.
                wave1.ChartType = tsmiIsShowValue.Checked ? SeriesChartType.Spline : SeriesChartType.FastLine;
                wave1.BorderWidth = 3;
                wave1.MarkerColor = Color.Red;
                wave1.MarkerStyle = MarkerStyle.Circle;
                wave1.IsValueShownAsLabel = true;
                wave1.Name = "曲线1";

                WaveRecChart.ChartAreas[0].AxisX.ScaleView.ZoomReset();
                pointIndex = 0;
                WaveRecChart.ChartAreas[0].AxisX.Minimum = 0;
                WaveRecChart.ChartAreas[0].AxisX.Maximum = (int)numDispMaxCnt.Value;
                WaveRecChart.Series.Add(wave1);
                MaxNum = AppMain.ChlList[chlId].GetDevByIndex(devId).GetDataItemCnt();
                WaveRecChart.Titles[0].Text = AppMain.ChlList[chlId].GetDevByIndex(devId).GetDataItem(itemId).strName;
            }
            //实时数据
            RealTimeDataShow();
        }
        /// <summary>
        /// 数据状态
        /// </summary>
        private void RealTimeDataShow()
        {
            // No point is added while the device is disconnected or not working, so X counts
            // samples actually taken rather than ticks.
            if (WaveRecChart.Series.Count <= 0 || !CurDev.isConnected || !CurDev.isWorking)
                return;
            DevDataItem dataitem = AppMain.ChlList[chlId].GetDevByIndex(devId).GetDataItem(itemId);
            // The text box shows the value formatted with the item's own format string.
            txtCurValue.Text = dataitem.dCurValue.ToString(dataitem.strFormat);

            int maxCnt = (int)numDispMaxCnt.Value;
            int keepCnt = maxCnt - 1;

            // pointIndex is 0 after a rebuild, so the first sample lands at X = 1.
            WaveRecChart.Series[0].Points.AddXY(pointIndex + 1, dataitem.dCurValue);

            pointIndex++;

            WaveRecChart.ResetAutoValues();

            // While the window is still filling, the axis only grows: with maxCnt = 100, the first
            // 100 points stay inside the 0..100 range set at load.
            if (WaveRecChart.ChartAreas[0].AxisX.Maximum < pointIndex)
            {
                WaveRecChart.ChartAreas[0].AxisX.Maximum = pointIndex;
            }
            // The outer loop runs at most once, because the inner loop trims below maxCnt. With
            // maxCnt = 100, adding the 101st point removes X = 1 and 2, keeps the 99 points X =
            // 3..101, and sets the X axis to 2..102.
            while (WaveRecChart.Series[0].Points.Count > maxCnt)
            {
                while (WaveRecChart.Series[0].Points.Count > keepCnt)
                {
                    WaveRecChart.Series[0].Points.RemoveAt(0);
                }
                WaveRecChart.ChartAreas[0].AxisX.Minimum = pointIndex - keepCnt;
                WaveRecChart.ChartAreas[0].AxisX.Maximum = WaveRecChart.ChartAreas[0].AxisX.Minimum + maxCnt;
            }
            // Forces a repaint so the new point appears at once.
            WaveRecChart.Invalidate();
        }

        private void tsmiIsShowValue_Click(object sender, EventArgs e)
        {
            if (WaveRecChart.Series.Count < 0)
            {
                tsmiIsShowValue.Checked = !tsmiIsShowValue.Checked;
                return;
            }
            // CheckOnClick toggles Checked before Click is raised, so this reads the new state.
            if (tsmiIsShowValue.Checked)
            {
                WaveRecChart.Series[0].ChartType = SeriesChartType.Spline;
            }
            else
            {
                WaveRecChart.Series[0].ChartType = SeriesChartType.FastLine;
            }
        }

        private void tsmiShowZeroY_Click(object sender, EventArgs e)
        {
            if (tsmiShowZeroY.Checked)
            {
                // Forces the Y axis range to include 0 even when all values are far from it.
                WaveRecChart.ChartAreas[0].AxisY.IsStartedFromZero = true;
            }
            else
            {
                WaveRecChart.ChartAreas[0].AxisY.IsStartedFromZero = false;
            }

        }

        /// <summary>
        /// Upper bound for itemId; this default only holds until Chart_Load replaces it with the
        /// device's item count.
        /// </summary>
        private int MaxNum = 10;
        private void tsmiNextItem_Click(object sender, EventArgs e)
        {
            // With MaxNum = 10 and itemId = 8, itemId becomes 9, Next is disabled, and Previous is
            // enabled because itemId is not 0.
            if (itemId < MaxNum - 1)
                itemId++;

            if (MaxNum - 1 == itemId)
                tsmiNextItem.Enabled = false;
            else
                tsmiNextItem.Enabled = true;
            if (itemId != 0)
                tsmiPreviousItem.Enabled = true;
            else
                tsmiPreviousItem.Enabled = false;
            // Only flags the change; the chart is rebuilt on the next timer tick.
            bChangeItem = true;
        }

        private void tsmiPreviousItem_Click(object sender, EventArgs e)
        {
            // itemId stops at 0; the enable states below are recomputed exactly as in
            // tsmiNextItem_Click.
            if (itemId > 0)
                itemId--;

            if (MaxNum - 1 == itemId)
                tsmiNextItem.Enabled = false;
            else
                tsmiNextItem.Enabled = true;
            if (itemId != 0)
                tsmiPreviousItem.Enabled = true;
            else
                tsmiPreviousItem.Enabled = false;
            bChangeItem = true;
        }

        
    }
   
}
