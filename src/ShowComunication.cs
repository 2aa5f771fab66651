/*
 * Shows sent and received communication frames in a dockable grid, filtered by a channel or device
 * picked in a tree. RefreshChlTree builds the tree from AppMain.ChlList and gives device children
 * only to InnerModbusChannel entries; picking a node sets iChlId and iDevId and raises isClear. A
 * timer dequeues one msgInfo per tick from AppMain.msgQueue and hands it to DisplayTxRxMsg. That
 * method applies the frozen, hidden and clear flags and the id filter, then appends a coloured row
 * with the frame as hex bytes. A clear request only takes effect when the next frame reaches
 * DisplayTxRxMsg.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PowerMonitor.Common;

using PowerMonitor.BaseCtrl;
using PowerMonitor.ModbusDev;
using System.Threading;
using System.Globalization;
using System.Diagnostics;

namespace PowerMonitor
{
    public partial class ShowComunication : baseDockForm
    {
        public ShowComunication()
        {
            InitializeComponent();
        }

        #region 1、属性
        /// <summary>
        /// Expose the current filter; -1 in either id means that level is not selected.
        /// </summary>
        public int IChlId { get { return iChlId; } }
        public int IDevId { get { return iDevId; } }
        /// <summary>
        /// Must equal the Name of the rebuilt root node, because tvDevices_AfterSelect compares
        /// against it to tell the root and the channel nodes apart.
        /// </summary>
        private string strRootName = "SysDevList";
        private string strRootText = "设备列表";
        /// <summary>
        /// Both -1 means the root or nothing is selected, and DisplayTxRxMsg then shows nothing;
        /// iChlId set with iDevId -1 means a whole channel is shown.
        /// </summary>
        private int iChlId = -1;
        private int iDevId = -1;
        #endregion

        public delegate void delDisRxTxMsg(msgInfo msg);

        private bool isFrozen = false;  //冻结报文标志位
        /// <summary>
        /// A deferred request set by the menu, by a tree selection or by a hidden form; the grid
        /// rows are only removed the next time DisplayTxRxMsg runs.
        /// </summary>
        private bool isClear = false;   //清空报文标志位

        /// <summary>
        /// Guards DisplayTxRxMsg so the flags and grid are changed by one caller at a time.
        /// </summary>
        private object LockHelper = new object();

        #region 2、窗口初始化
        private void ShowComunication_Load(object sender, EventArgs e)
        {
            this.RefreshChlTree();
        }

        /// <summary>
        /// 根据通道列表加载树节点
        /// </summary>
        /// <returns></returns>
        public bool RefreshChlTree()
        {
            TreeNode chlNode = null;
            int cntChl = 0;
            // Clearing also drops the designer's root node, so it is rebuilt below with the same
            // name and images.
            this.tvDevices.Nodes.Clear();
            TreeNode rootNode = new TreeNode(strRootText);
            rootNode.Name = strRootName;
            rootNode.ImageIndex = 1;
            rootNode.SelectedImageIndex = 0;
            // One child per channel, named by ChannelId as a string; later lookups compare node
            // names against ChannelId.ToString().
            for (int iChl = 0; iChl < AppMain.ChlList.Count; iChl++)
            {
                chlNode = new TreeNode();
                cntChl++;
                chlNode.Name = AppMain.ChlList[iChl].baseChlPara.ChannelId.ToString();
                chlNode.Text = AppMain.ChlList[iChl].baseChlPara.ChannelName;
                this.RefreshDevTree(ref chlNode, AppMain.ChlList[iChl]);
                rootNode.Nodes.Add(chlNode);
            }
            this.tvDevices.Nodes.Add(rootNode);
            this.tvDevices.ExpandAll();     //展开所有节点

            // With no channels only the root remains and no selection is made.
            if (cntChl == 0) return false;

            // Only when the first channel has at least one device is that device selected; the
            // handler is then called directly so the filter is set at load.
            if (tvDevices.TopNode != null && tvDevices.TopNode.Nodes.Count > 0 && tvDevices.TopNode.FirstNode.Nodes.Count > 0)
            {
                tvDevices.SelectedNode = tvDevices.TopNode.Nodes[0].FirstNode;
                this.tvDevices_AfterSelect(null, new TreeViewEventArgs(tvDevices.TopNode.FirstNode.FirstNode));
            }

            return true;

        }

        /// <summary>
        /// Adds one child per device of an InnerModbusChannel, named by m_DevId and labelled with
        /// m_DevName; any other channel type gets no children and the method returns false.
        /// </summary>
        private bool RefreshDevTree(ref TreeNode node, Channel Chl)
        {
            InnerModbusChannel innerModbus = null;
            if (Chl is InnerModbusChannel)
            {
                innerModbus = Chl as InnerModbusChannel;
            }

            if (innerModbus != null)
            {
                for (int iDev = 0; iDev < innerModbus.m_DeviceList.Count; iDev++)
                {
                    node.Nodes.Add(
                        innerModbus.m_DeviceList[iDev].m_DevId.ToString(),
                        innerModbus.m_DeviceList[iDev].m_DevName
                        );
                }
                return true;
            }
            return false;
        }
        #region 2.1 在表格中显示收发报文的数目
        /// <summary>
        /// Draws the 1-based row number in the row header at an offset of 15 by 4 pixels; row index
        /// 0 shows "1".
        /// </summary>
        private void dgvComMsg_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(dgvComMsg.RowHeadersDefaultCellStyle.ForeColor))
                e.Graphics.DrawString((e.RowIndex + 1).ToString(CultureInfo.CurrentUICulture), dgvComMsg.DefaultCellStyle.Font, brush, e.RowBounds.Location.X + 15, e.RowBounds.Location.Y + 4);
        }
        #endregion
        #region 2.1 通过右键菜单冻结、清空表格内容
        /// <summary>
        /// The menu item shows the action the next click performs: while frozen it reads "取消冻结"
        /// with the unlock image.
        /// </summary>
        private void tsmiFrozenMsg_Click(object sender, EventArgs e)
        {
            if (isFrozen == true)
            {
                tsmiFrozenMsg.Image = Properties.Resources._lock;
                tsmiFrozenMsg.Text = "冻结报文";
            }
            else
            {
                tsmiFrozenMsg.Image = Properties.Resources.unlock;
                tsmiFrozenMsg.Text = "取消冻结";
            }
            isFrozen = !isFrozen;
        }

        /// <summary>
        /// Only sets the flag; the grid is emptied when the next frame is displayed.
        /// </summary>
        private void tsmiClearMsg_Click(object sender, EventArgs e)
        {
            isClear = true;
        }
        #endregion

        #endregion

        #region 3、显示收发报文
        public void DisplayTxRxMsg(msgInfo msg)
        {
            bool gotLock = false;
            try
            {
                // gotLock records whether the lock was taken, so the finally block releases it
                // only then.
                Monitor.Enter(LockHelper, ref gotLock);

                // While frozen, frames already dequeued by the timer are discarded, not kept for
                // later.
                if (isFrozen == true) return;

                // While the form is hidden, frames are dropped and a clear is requested, so stale
                // rows are gone when it is shown again.
                if (base.Visible == false)
                {
                    isClear = true;
                    return;
                }
                if (isClear == true)
                {
                    isClear = false;
                    dgvComMsg.Rows.Clear();
                }

                string strDevName = "";

                // Filter: with iChlId 2 and iDevId -1 every frame with chlId 2 passes; with iChlId
                // 2 and iDevId 5 only frames with chlId 2 and devId 5 pass.
                if (iChlId < 0 && iDevId < 0) return;
                if (iChlId >= 0 && iDevId == -1 && iChlId != msg.chlId) return;
                if (iDevId >= 0)
                {
                    if (iChlId != msg.chlId || iDevId != msg.devId) return;
                }

                if (iDevId >= 0)
                {
                    // Labels use the selected ids with two digits, e.g. channel 3 and device 7
                    // give "C03_D07", and channel 3 alone gives "C03".
                    strDevName = "C" + iChlId.ToString("D2") + "_D" + iDevId.ToString("D2");
                }
                else
                {
                    strDevName = "C" + iChlId.ToString("D2");
                }



                // The designer sets Tag to "1"; a Tag of "0" turns display off.
                if (int.Parse(dgvComMsg.Tag.ToString()) == 0) return;   //显示报文功能关闭
                // Once the count exceeds 500, one oldest row is removed per added row, keeping the
                // grid near that size.
                if (dgvComMsg.Rows.Count > 500) dgvComMsg.Rows.RemoveAt(0);

                dgvComMsg.Rows.Add();
                DataGridViewRow dgvRow = null;
                try
                {
                    // Count - 2 is the row just added, because the grid keeps its new-row
                    // placeholder as the last row.
                    dgvRow = dgvComMsg.Rows[dgvComMsg.Rows.Count - 2];

                    // The index is -1 when no rows are on screen; otherwise the grid scrolls to
                    // show the new row.
                    if (dgvComMsg.FirstDisplayedScrollingRowIndex != -1)
                    {
                        dgvComMsg.FirstDisplayedScrollingRowIndex = dgvComMsg.Rows.Count - 2;    //自动滚动条

                    }
                }
                catch
                {
                    // Any exception here ends the call and leaves the added row blank.
                    return;
                }
                // Send types show the send time as HH:mm:ss:fff, and receive types show the
                // elapsed milliseconds. The colour separates normal, Ins and failed frames, and
                // unknown types are shown like msgSend.
                switch (msg.msgType)
                {
                    case eMsgType.msgSend:
                        dgvRow.Cells[0].Value = strDevName + "发送";
                        dgvRow.Cells[1].Value = msg.sendtime.ToString("HH:mm:ss:fff");
                        dgvRow.DefaultCellStyle.BackColor = Color.PowderBlue;
                        break;
                    case eMsgType.msgReceiveOK:
                        dgvRow.Cells[0].Value = strDevName + "接收";
                        dgvRow.Cells[1].Value = msg.elapse.ToString() + "ms";
                        dgvRow.DefaultCellStyle.BackColor = Color.LightGreen;
                        break;
                    case eMsgType.msgInsSend:
                        dgvRow.Cells[0].Value = strDevName + "发送";
                        dgvRow.Cells[1].Value = msg.sendtime.ToString("HH:mm:ss:fff");
                        dgvRow.DefaultCellStyle.BackColor = Color.LightYellow;
                        break;
                    case eMsgType.msgInsReceiveOK:
                        dgvRow.Cells[0].Value = strDevName + "接收";
                        dgvRow.Cells[1].Value = msg.elapse.ToString() + "ms";
                        dgvRow.DefaultCellStyle.BackColor = Color.GreenYellow;
                        break;
                    case eMsgType.msgReceiveFail:
                        dgvRow.Cells[0].Value = strDevName + "接收";
                        dgvRow.Cells[1].Value = msg.elapse.ToString() + "ms";
                        dgvRow.DefaultCellStyle.BackColor = Color.IndianRed;
                        break;
                    case eMsgType.msgInsReceiveFail:
                        dgvRow.Cells[0].Value = strDevName + "接收";
                        dgvRow.Cells[1].Value = msg.elapse.ToString() + "ms";
                        dgvRow.DefaultCellStyle.BackColor = Color.Tomato;
                        break;
                    default:
                        dgvRow.Cells[0].Value = strDevName + "发送";
                        dgvRow.Cells[1].Value = msg.sendtime.ToString("HH:mm:ss:fff");
                        dgvRow.DefaultCellStyle.BackColor = Color.PowderBlue;
                        break;
                }

                string strAll = "";
                if (msg.msgBytes != null)
                {
                    // Each byte becomes two uppercase hex digits plus two spaces, e.g. bytes 0x01
                    // and 0x03 give "01  03  "; an empty array leaves the cell empty.
                    for (int i = 0; i < msg.msgBytes.Length; i++)
                    {
                        strAll = strAll + msg.msgBytes[i].ToString("X02") + "  ";
                    }
                    dgvRow.Cells[2].Value = strAll;
                }
                else
                {
                    dgvRow.Cells[2].Value = "无报文";
                }
            }
            finally
            {
                if (gotLock == true)
                {
                    Monitor.Exit(LockHelper);
                }
            }
        }
        #endregion

        #region 4、设备树操作事件
        private void tvDevices_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                // Frames queued under the old filter are discarded so they are not shown under the
                // new one.
                AppMain.msgQueue.Clear();
                // Reads tvDevices.SelectedNode rather than e.Node, so the direct call from
                // RefreshChlTree depends on SelectedNode having been set just before it.
                if (tvDevices.SelectedNode.Name == strRootName || tvDevices.SelectedNode == null)
                {
                    this.iChlId = -1;
                    this.iDevId = -1;
                }
                else if (tvDevices.SelectedNode.Parent.Name == strRootName)
                {
                    // If no channel matches the node name, both ids keep their previous values.
                    for (int i = 0; i < AppMain.ChlList.Count; i++)
                    {
                        if (tvDevices.SelectedNode.Name == AppMain.ChlList[i].baseChlPara.ChannelId.ToString())
                        {
                            this.iChlId = AppMain.ChlList[i].baseChlPara.ChannelId;
                            this.iDevId = -1;
                            break;
                        }
                    }
                }
                else
                {
                    // GetDevIdFromSelNode also sets iChlId as a side effect; if it returns -1 with
                    // iChlId set, DisplayTxRxMsg treats the selection as a whole channel.
                    this.iDevId = GetDevIdFromSelNode(tvDevices.SelectedNode);
                }
                // The grid is cleared on the next displayed frame, so rows from the previous
                // filter don't mix with new ones.
                this.isClear = true;
            }
            catch (Exception exp)
            {
                Trace.WriteLine(exp.Message);
            }

        }
        /// <summary>
        /// Works from tvDevices.SelectedNode and its parent, finding the channel whose ChannelId
        /// string equals the parent's name; a non-Modbus channel returns -1 without changing
        /// iChlId.
        /// </summary>
        private int GetDevIdFromSelNode(TreeNode node)
        {
            InnerModbusChannel innerModbus = null;
            int iChl;
            for (iChl = 0; iChl < AppMain.ChlList.Count; iChl++)
            {
                if (tvDevices.SelectedNode.Parent.Name == (AppMain.ChlList[iChl].baseChlPara.ChannelId.ToString()))
                {
                    if (AppMain.ChlList[iChl] is InnerModbusChannel)
                    {
                        innerModbus = AppMain.ChlList[iChl] as InnerModbusChannel;
                    }
                    if (innerModbus == null)
                    {
                        return -1;
                    }
                    this.iChlId = AppMain.ChlList[iChl].baseChlPara.ChannelId;
                    break;
                }
            }
            if (innerModbus == null)
            {
                return -1;
            }
            // Matches the node name against each m_DevId string and returns -1 when none matches.
            for (int iDev = 0; iDev < innerModbus.m_DeviceList.Count; iDev++)
            {
                if (tvDevices.SelectedNode.Name == innerModbus.m_DeviceList[iDev].m_DevId.ToString())
                {
                    return innerModbus.m_DeviceList[iDev].m_DevId;
                }
            }
            return -1;
        }
        private void ShowComunication_Activated(object sender, EventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// 50ms读取一次报文
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread at the designer's 50 ms interval and shows at most one frame
            // per tick, about 20 per second.
            if (AppMain.msgQueue.Count > 0)
            {
                DisplayTxRxMsg(AppMain.msgQueue.Dequeue());
            }
            // If more than 50 frames remain after the dequeue, the whole backlog is dropped; e.g.
            // with 52 queued, one is shown and 51 are discarded.
            if (AppMain.msgQueue.Count > 50)
            {
                AppMain.msgQueue.Clear();
            }
        }


    }
}
