/*
 * Runs the tool from the notification area. A Sampler raises readings on a worker thread, and
 * OnSample posts each one to the UI thread through the card's handle. ApplySample then integrates
 * energy, feeds the rolling list and the HistoryStore, checks the budget every 30 seconds and
 * redraws the tray icon and tooltip. Shared state (_last, _hist, _wh, _lastTime) is only touched
 * on the UI thread, so the Windows Forms timers and menu handlers here read it directly. A named
 * auto-reset event lets another process ask for the panel, and ExitApp sets _exiting before
 * releasing anything.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace PowerMonitor
{
    /// <summary>
    /// Tray-only controller:
    /// - single click opens the panel; double-click opens statistics.
    /// - tray number = TOTAL/CPU/GPU watts (right-click menu)
    /// </summary>
    internal sealed class TrayContext : ApplicationContext
    {
        /// <summary>
        /// Loaded in the constructor and handed by reference to the sampler, card and stats window,
        /// so every menu change mutates the same instance those receive.
        /// </summary>
        private readonly AppSettings _cfg = new AppSettings();
        private readonly NotifyIcon _ni = new NotifyIcon();
        private readonly ContextMenuStrip _menu = new ContextMenuStrip();
        private readonly CardForm _card = new CardForm();
        private readonly Sampler _sampler;
        private ToolStripMenuItem _miStartup;
        private Icon _icon;
        /// <summary>
        /// Null until the first sample is applied, and ShowPanel and the snapshot code pass it on
        /// as is.
        /// </summary>
        private Reading _last;
        /// <summary>
        /// Rolling window of the last 120 r.TotalSm values, oldest at index 0, passed to the card.
        /// </summary>
        private readonly System.Collections.Generic.List<double> _hist
            = new System.Collections.Generic.List<double>();
        /// <summary>
        /// Watt-hours integrated since launch from r.TotalSm, kept apart from the HistoryStore
        /// totals that the tooltip and budget read.
        /// </summary>
        private double _wh;
        private bool _exiting;
        private HistoryStore _history;
        /// <summary>
        /// Null or disposed means no statistics window is open.
        /// </summary>
        private StatsForm _stats;
        private string _statsSnapPath;
        private readonly System.Collections.Generic.List<ToolStripMenuItem> _metricItems
            = new System.Collections.Generic.List<ToolStripMenuItem>();
        private readonly System.Collections.Generic.List<ToolStripMenuItem> _intervalItems
            = new System.Collections.Generic.List<ToolStripMenuItem>();
        /// <summary>
        /// Sampling choices in milliseconds. Item i of _intervalItems corresponds to _intervals[i],
        /// which the Opening handler relies on to place the check mark.
        /// </summary>
        private readonly int[] _intervals = new[] { 500, 1000, 2000, 5000 };
        private Timer _autoTimer;      // Auto-open stats after start

        // Named event another instance sets to bring up the panel.
        private EventWaitHandle _showEvent;
        private Thread _signalThread;

        // Tray icon residency helpers
        private Timer _promoteTimer;   // retries tray promotion a few times
        private Timer _trimTimer;      // shrink working set while in the tray
        private System.Threading.Timer _trimStartTimer; // one trim shortly after start
        private Timer _snapTimer;      // verification snapshots
        /// <summary>
        /// Set only by --snapshot; non-empty means the card snapshot is written and the app then
        /// exits.
        /// </summary>
        private string _snapPath;
        private int _promoteTries;

        /// <summary>
        /// MinValue makes the first sample run a budget check at once, since its distance from
        /// MinValue far exceeds 30 seconds.
        /// </summary>
        private DateTime _lastBudgetCheck = DateTime.MinValue;   // time of last budget check

        // Last values used to draw the tray number (avoid re-drawing the same
        // icon every tick)
        private string _iconText = "";
        /// <summary>
        /// Color.Empty never equals a drawn colour, so the first real reading always builds a fresh
        /// icon.
        /// </summary>
        private Color _iconColor = Color.Empty;

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr proc, IntPtr min, IntPtr max);

        /// <summary>
        /// Uses the system small-icon width; a reported width under 12, such as 0, falls back to
        /// 16.
        /// </summary>
        private static int IconSize()
        {
            // Real tray slot size for the current DPI (16 @100%, 32 @200%).
            int s = System.Windows.Forms.SystemInformation.SmallIconSize.Width;
            if (s < 12) s = 16;
            return s;
        }

        /// <summary>Trim our own working set so private memory stays low.</summary>
        private static void TrimMemory()
        {
            // Passing -1 for both sizes asks Windows to remove as many pages as possible from the
            // working set; failures are ignored.
            try { SetProcessWorkingSetSize(GetCurrentProcess(), (IntPtr)(-1), (IntPtr)(-1)); }
            catch { }
        }

        /// <summary>
        /// Settings load before history and sampler use them, the card handle exists before the
        /// sampler starts posting to it, and the tray icon is visible before the first reading
        /// arrives.
        /// </summary>
        public TrayContext()
        {
            _cfg.Load();
            _cfg.Save();          // persist defaults

            // First run: default to launching with Windows
            if (_cfg.FirstRun)
            {
                // On first run, launching with Windows is switched on and the settings are saved
                // again.
                Startup.Set(true);
                _cfg.Save();
            }

            _history = new HistoryStore();
            // Retention is assigned before Load, so the store already has it while loading.
            _history.RetentionDays = _cfg.RetentionDays;
            _history.Load();

            _sampler = new Sampler(_cfg);
            _sampler.Update += OnSample;      // runs on worker thread

            _ = _card.Handle;                 // create the handle so BeginInvoke works
            _card.History = _history;
            BuildMenu();

            _ni.ContextMenuStrip = _menu;
            _ni.MouseClick += (s, e) =>
            {
                // Only single-click events open the panel; double-clicks are handled separately
                // below.
                if (e.Button == MouseButtons.Left && e.Clicks == 1) ShowPanel();
            };
            _ni.MouseDoubleClick += (s, e) =>
            {
                if (e.Button == MouseButtons.Left) ShowStats();  // statistics
            };
            _ni.Visible = true;

            // A null reading draws the grey placeholder, so the tray slot is never empty while
            // waiting for data.
            RefreshTray(null);
            _ni.Text = "功耗监控 · 启动中…";
            _sampler.Start();

            // Signal handler for the SAME process (single instance preserved).
            _showEvent = new EventWaitHandle(false, EventResetMode.AutoReset,
                "PowerMonitor.ShowPanel");
            _signalThread = new Thread(SignalLoop);
            // As a background thread it does not hold the process open after Application.Exit.
            _signalThread.IsBackground = true;
            _signalThread.Name = "ShowSignal";
            _signalThread.Start();

            // Ask Explorer to promote the icon; retried a few times after startup.
            _promoteTimer = new Timer();
            _promoteTimer.Interval = 3000;
            _promoteTimer.Tick += (s, e) =>
            {
                _promoteTries++;
                // Stops after a successful promotion or the third attempt, so retries last about 9
                // seconds at 3-second intervals.
                if (TrayPromote.Apply(Application.ExecutablePath) || _promoteTries >= 3)
                    _promoteTimer.Stop();
            };
            _promoteTimer.Start();

            // Trim working set so private memory stays low while resident.
            _trimTimer = new Timer();
            _trimTimer.Interval = 90000;
            _trimTimer.Tick += (s, e) => TrimMemory();
            _trimTimer.Start();
            // The one-shot thread timer adds a trim 6 seconds after start; a period of -1 disables
            // repeats. The field keeps it from being collected before it fires.
            _trimStartTimer = new System.Threading.Timer(_ => TrimMemory(), null, 6000, -1);

            // Reposition the card when display settings change.
            try
            {
                // The reposition is marshalled through the card's handle onto the UI thread;
                // failures to subscribe or invoke are ignored.
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged +=
                    (s, e) =>
                    {
                        try
                        {
                            if (_card.IsHandleCreated)
                                _card.BeginInvoke((MethodInvoker)(() => _card.Reposition()));
                        }
                        catch { }
                    };
            }
            catch { }

            // Dev flag: --stats opens the STATISTICS window on launch (for QA).
            // Dev flag: --snapshot PATH --snapshot-stats PATH writes PNGs and exits.
            var args = Environment.GetCommandLineArgs();
            bool autoStats = false;
            // Stops one short of the end so args[i + 1] always exists; a trailing --snapshot with
            // no path is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--snapshot") _snapPath = args[i + 1];
                if (args[i] == "--snapshot-stats") _statsSnapPath = args[i + 1];
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--stats") autoStats = true;
            }
            if (autoStats)
            {
                var t = new Timer();
                t.Interval = 700;
                // Stops itself on the first tick, so statistics open once, 700 ms after launch.
                t.Tick += (s, e) => { t.Stop(); ShowStats(); };
                t.Start(); GC.KeepAlive(t);
                _autoTimer = t;
            }
            if (!string.IsNullOrEmpty(_snapPath) || !string.IsNullOrEmpty(_statsSnapPath))
            {
                _snapTimer = new Timer();
                _snapTimer.Interval = 2500;     // allow a few samples
                _snapTimer.Tick += (s, e) =>
                {
                    _snapTimer.Stop();
                    try
                    {
                        if (!string.IsNullOrEmpty(_snapPath))
                        {
                            // Writes the card image, then tray16.png and tray16-8x.png into the
                            // same folder.
                            _card.SaveSnapshot(_snapPath, _last, _hist, _wh, _cfg);
                            SaveIconSnapshot(_snapPath);
                        }
                        if (!string.IsNullOrEmpty(_statsSnapPath))
                        {
                            using (var win = new StatsForm(_history, _cfg))
                            {
                                win.SaveSnapshot(_statsSnapPath);
                                // Simulates a hover at 63% across and 42% down the client area
                                // before the second capture.
                                win.DebugHover((int)(win.ClientSize.Width * 0.63),
                                               (int)(win.ClientSize.Height * 0.42));
                                string d = Path.GetDirectoryName(_statsSnapPath);
                                string b = Path.GetFileNameWithoutExtension(_statsSnapPath);
                                // Names derive from the given path: stats.png yields
                                // stats-hover.png, stats-sessions.png and stats-months.png beside
                                // it.
                                win.SaveSnapshot(Path.Combine(d, b + "-hover.png"));
                                // Views 1 and 2 are captured after the default view by setting
                                // View directly on the same window.
                                win.View = 1;
                                win.SaveSnapshot(Path.Combine(d, b + "-sessions.png"));
                                win.View = 2;
                                win.SaveSnapshot(Path.Combine(d, b + "-months.png"));
                            }
                        }
                    }
                    catch (Exception x) { Paths.Log("snapshot: " + x.Message); }
                    // Runs whether or not a snapshot failed, so snapshot mode always ends the
                    // process.
                    ExitApp();
                };
                _snapTimer.Start();
            }
        }

        /// <summary>
        /// Waits in 500 ms slices so _exiting is re-checked at least twice a second. Each signal
        /// posts ShowPanel to the UI thread through the card, and any exception from the wait ends
        /// the loop.
        /// </summary>
        private void SignalLoop()
        {
            while (!_exiting)
            {
                try
                {
                    if (_showEvent.WaitOne(500))
                    {
                        if (_card.IsHandleCreated)
                            _card.BeginInvoke((MethodInvoker)(() => ShowPanel()));
                    }
                }
                catch { break; }
            }
        }

        /// <summary>
        /// Builds the tray menu once. Check marks are set in the Opening handler rather than here,
        /// so they mirror _cfg and the startup setting each time the menu opens.
        /// </summary>
        private void BuildMenu()
        {
            _menu.ShowImageMargin = false;
            _menu.Font = new Font("Microsoft YaHei UI", 9f);

            var miPanel = new ToolStripMenuItem("打开面板");
            miPanel.Font = new Font(_menu.Font, FontStyle.Bold);
            miPanel.Click += (s, e) => ShowPanel();

            var miStats = new ToolStripMenuItem("功耗统计…");
            miStats.Click += (s, e) => ShowStats();

            // tray display metric radio items
            var miMetric = new ToolStripMenuItem("托盘显示");
            var labels = new[] { "总功耗", "CPU 功耗", "GPU 功耗" };
            for (int i = 0; i < 3; i++)
            {
                // A for-loop variable is shared across iterations, so lambdas capturing i directly
                // would all see 3 after the loop; the copy gives each handler its own index.
                int idx = i;
                var it = new ToolStripMenuItem(labels[i]);
                it.Click += (s, e) => SetMetric(idx);
                miMetric.DropDownItems.Add(it);
                _metricItems.Add(it);
            }

            // sampling interval radio items
            var miInterval = new ToolStripMenuItem("采样间隔");
            for (int i = 0; i < _intervals.Length; i++)
            {
                int ms = _intervals[i];
                // Values of 1000 ms or more show whole seconds, so 2000 shows 2 with the seconds
                // label, while 500 keeps the millisecond label.
                var it = new ToolStripMenuItem(ms >= 1000 ? (ms/1000)+" 秒" : ms+" 毫秒");
                it.Click += (s, e) => SetInterval(ms);
                miInterval.DropDownItems.Add(it);
                _intervalItems.Add(it);
            }

            _miStartup = new ToolStripMenuItem("开机自启");
            _miStartup.Click += (s, e) =>
            {
                // Reads the state back after toggling, so the check mark shows what Startup
                // reports rather than what was requested.
                Startup.Set(!Startup.IsEnabled());
                _miStartup.Checked = Startup.IsEnabled();
            };

            var miPin = new ToolStripMenuItem("固定托盘图标");
            miPin.Click += (s, e) =>
            {
                // The balloon text depends on whether promotion succeeded.
                bool ok = TrayPromote.Apply(Application.ExecutablePath);
                _ni.ShowBalloonTip(2500, "功耗监控",
                    ok ? "已设为常驻托盘；若仍在折叠区，重启资源管理器后生效。"
                       : "尚未注册到托盘，请稍后再试。",
                    ToolTipIcon.Info);
            };

            var miProbe = new ToolStripMenuItem("重新检测传感器");
            miProbe.Click += (s, e) =>
            {
                // Clearing _lastTime gives the next sample dt 0, so the pause while sensors reset
                // adds no energy.
                _sampler.ResetSensors();
                _lastTime = DateTime.MinValue;
            };

            var miExit = new ToolStripMenuItem("退出");
            miExit.Click += (s, e) => ExitApp();

            _menu.Items.Add(miPanel);
            _menu.Items.Add(miStats);
            _menu.Items.Add(new ToolStripSeparator());
            _menu.Items.Add(miMetric);
            _menu.Items.Add(miInterval);
            _menu.Items.Add(new ToolStripSeparator());
            _menu.Items.Add(_miStartup);
            _menu.Items.Add(miPin);
            _menu.Items.Add(miProbe);
            _menu.Items.Add(new ToolStripSeparator());
            _menu.Items.Add(miExit);

            _menu.Opening += (s, e) =>
            {
                // Index 0 is total, 1 CPU and 2 GPU, matching both the label order and
                // RefreshTray.
                for (int i = 0; i < _metricItems.Count; i++)
                    _metricItems[i].Checked = (_cfg.TrayMetric == i);
                for (int i = 0; i < _intervalItems.Count; i++)
                    _intervalItems[i].Checked = (_cfg.IntervalMs == _intervals[i]);
                _miStartup.Checked = Startup.IsEnabled();
            };
        }

        /// <summary>
        /// Clearing _iconText guarantees a redraw even when the new metric formats to the same text
        /// and colour.
        /// </summary>
        private void SetMetric(int m)
        {
            _cfg.TrayMetric = m;
            _cfg.Save();
            _iconText = "";            // force icon redraw
            RefreshTray(_last);
            if (_card.Visible && _last != null)
                _card.UpdateData(_last, _hist, _wh, _cfg);
        }

        private void SetInterval(int ms)
        {
            // Only the stored setting and the visible card are updated here.
            _cfg.IntervalMs = ms;
            _cfg.Save();
            if (_card.Visible && _last != null)
                _card.UpdateData(_last, _hist, _wh, _cfg);
        }

        /// <summary>
        /// Called on the sampler's worker thread. It does no work itself but posts ApplySample to
        /// the UI thread via the card, and any exception from BeginInvoke is swallowed.
        /// </summary>
        private void OnSample(Reading r)
        {
            if (_exiting) return;
            try
            {
                if (!_card.IsHandleCreated) return;
                // Integrate energy on the UI thread (same ordering as card)
                _card.BeginInvoke((MethodInvoker)(() => ApplySample(r)));
            }
            catch { }
        }

        private void ApplySample(Reading r)
        {
            if (_exiting) return;
            // Rectangle rule using the new reading: 150 W over 2 s adds 150 × 2 / 3600 ≈ 0.083 Wh.
            // A first sample, a backwards clock or a gap of 30 s or more adds nothing and passes
            // dt 0 on.
            double dt = 0.0;
            if (_lastTime != DateTime.MinValue)
            {
                dt = (r.Time - _lastTime).TotalSeconds;
                if (dt > 0 && dt < 30) _wh += r.TotalSm * dt / 3600.0;
                else dt = 0;
            }
            _lastTime = r.Time;

            _last = r;
            // Keeps the newest 120 values; at a 1000 ms interval that is about two minutes.
            _hist.Add(r.TotalSm);
            while (_hist.Count > 120) _hist.RemoveAt(0);

            // The history receives the same clamped dt, so its totals skip the same gaps as _wh.
            _history.AddSample(r, dt);
            _history.Flush(false);

            // Periodically re-check budget (off frame path)
            if ((r.Time - _lastBudgetCheck).TotalSeconds >= 30.0)
            {
                // Paced by sample timestamps, so no check runs while no samples arrive.
                _lastBudgetCheck = r.Time;
                CheckBudget();
            }

            // The tray and visible windows are refreshed last, so they show totals that already
            // include this reading.
            RefreshTray(r);
            if (_card.Visible) _card.UpdateData(r, _hist, _wh, _cfg);
            if (_stats != null && !_stats.IsDisposed && _stats.Visible)
                _stats.NotifyData(r);
        }

        /// <summary>
        /// Timestamp of the previously applied reading; DateTime.MinValue means there is no
        /// baseline yet.
        /// </summary>
        private DateTime _lastTime = DateTime.MinValue;

        /// <summary>
        /// Negative values show --. At 1000 W and above it shows kilowatts with one decimal (1234 →
        /// 1.2k); otherwise whole watts (87.6 → 88). Invariant culture keeps a dot separator.
        /// </summary>
        private static string TrayText(double v)
        {
            if (v < 0) return "--";
            if (v >= 1000) return (v / 1000.0).ToString("0.0", CultureInfo.InvariantCulture) + "k";
            return Math.Round(v).ToString("0", CultureInfo.InvariantCulture);
        }

        private void RefreshTray(Reading r)
        {
            if (r == null)
            {
                // The null path always rebuilds the grey placeholder and records -- so a later
                // real value differs.
                if (_icon != null) { _icon.Dispose(); _icon = null; }
                _icon = IconFactory.Create("--", CardForm.Dim, IconSize());
                _ni.Icon = _icon;
                _iconText = "--";
                return;
            }

            double val; double warn; double hot;
            // Each metric has its own green, amber and red limits; for total, 120 W is amber
            // because it is at least 90 but under 190.
            if (_cfg.TrayMetric == 1) { val = r.CpuSm; warn = 25; hot = 65; }
            else if (_cfg.TrayMetric == 2) { val = r.GpuSm; warn = 20; hot = 80; }
            else { val = r.TotalSm; warn = 90; hot = 190; }

            string txt = TrayText(val);
            Color c = val < warn ? CardForm.Green
                     : val < hot ? CardForm.Amber
                                  : CardForm.Red;

            // Only redraw the icon when the displayed number or colour changes.
            if (txt != _iconText || !c.Equals(_iconColor) || _ni.Icon == null)
            {
                var newIcon = IconFactory.Create(txt, c, IconSize());
                // Assign the new icon first, then dispose the old one.
                var oldIcon = _icon;
                _icon = newIcon;
                _ni.Icon = _icon;
                if (oldIcon != null) oldIcon.Dispose();
                _iconText = txt; _iconColor = c;
            }

            // Sensors not reporting ok show a dash, while the total always shows a number.
            string cpu = r.CpuOk ? W1(r.CpuSm) + " W" : "—";
            string gpu = r.GpuOk ? W1(r.GpuSm) + " W" : "—";
            // Today's energy comes from the HistoryStore rather than the session total _wh.
            double tw = _history.TodayWh();
            string kwhStr = "今日 " + (tw / 1000.0).ToString("0.000", CultureInfo.InvariantCulture) + " kWh";
            string tip =
                "整机 " + W1(r.TotalSm) + " W\n" +
                "CPU " + cpu + " · GPU " + gpu + "\n" +
                kwhStr + "\n" +
                "平台 " + r.PlatformW.ToString("0", CultureInfo.InvariantCulture) + " W 估算";
            // The tooltip is cut to at most 127 characters before it is assigned.
            if (tip.Length > 127) tip = tip.Substring(0, 127);
            if (_ni.Text != tip) _ni.Text = tip;       // avoid redundant Shell_NotifyIcon
        }

        /// <summary>
        /// One decimal for non-negative watts; negatives show --.
        /// </summary>
        private static string W1(double v)
        {
            return v >= 0 ? v.ToString("0.0", CultureInfo.InvariantCulture) : "--";
        }

        /// <summary>Notify (once per level) when monthly electricity cost crosses budget.</summary>
        private void CheckBudget()
        {
            try
            {
                if (_cfg.MonthlyBudgetYuan <= 0) return;      // disabled
                var now = DateTime.Now;
                double whMonth = _history.MonthWh(now);
                if (whMonth <= 0) return;
                // Example: 80 kWh at 0.6 per kWh costs 48; against a budget of 50 that is 96%,
                // which selects the 80 threshold.
                double cost = (whMonth / 1000.0) * _cfg.PricePerKwh;
                double pct = cost / _cfg.MonthlyBudgetYuan * 100.0;

                // State and one-shot keyed by YYYY-MM:threshold
                string monthKey = now.ToString("yyyy-MM", CultureInfo.InvariantCulture);
                int thr = pct >= 100.0 ? 100 : pct >= 80.0 ? 80 : 0;
                // Below 80% nothing is shown and the stored state is left untouched.
                if (thr == 0) return;

                string state = _cfg.BudgetAlertState ?? "";
                // After this month's 100 alert is stored, nothing more fires. An earlier 80 alert
                // does not block a later 100, so each level shows at most once per month.
                if (state.StartsWith(monthKey + ":100", StringComparison.Ordinal)) return;   // latch clears next month
                if (thr == 80 && state.StartsWith(monthKey + ":80", StringComparison.Ordinal)) return;

                // State is saved before the balloon, so a failed display still counts as shown.
                _cfg.BudgetAlertState = monthKey + ":" + thr;
                _cfg.Save();

                string title = thr >= 100 ? "本月电费已超预算" : "本月电费接近预算";
                string body = string.Format(
                    "已用 ¥{0:0.00} / 预算 ¥{1:0.00}（{2:0}%）\n本月用电 {3:0.00} kWh · 单价 ¥{4:0.00}/kWh",
                    cost, _cfg.MonthlyBudgetYuan, pct,
                    whMonth / 1000.0, _cfg.PricePerKwh);
                _ni.ShowBalloonTip(6000, title, body,
                    thr >= 100 ? ToolTipIcon.Error : ToolTipIcon.Warning);
            }
            catch (Exception x) { Paths.Log("budget: " + x.Message); }
        }

        private void ShowPanel()
        {
            // The card receives _last as is, including null before the first sample.
            _card.ShowPanel(_last, _hist, _wh, _cfg);
        }

        private void ShowStats()
        {
            try
            {
                // Reuses one window; FormClosed clears _stats so the next call builds a fresh one.
                if (_stats == null || _stats.IsDisposed)
                {
                    _stats = new StatsForm(_history, _cfg);
                    _stats.FormClosed += (s, e) => _stats = null;
                }
                if (!_stats.Visible) _stats.Show();
                // Promote above the floating card and give it keyboard focus
                _stats.TopMost = true;
                _stats.TopMost = false;
                _stats.BringToFront();
                _stats.Activate();
                // Refreshes even when the window was already open, so reopening shows current
                // data.
                _stats.RefreshView();
            }
            catch (Exception x) { Paths.Log("stats: " + x); }
        }

        /// <summary>Save a 16x16 tray-icon PNG beside the card for verification.</summary>
        private void SaveIconSnapshot(string cardPath)
        {
            try
            {
                string dir = Path.GetDirectoryName(cardPath);
                // Returns without writing when the card path has no folder part.
                if (string.IsNullOrEmpty(dir)) return;
                // Always uses the total metric and its 90/190 limits at 16 px, whatever the tray
                // shows; with no reading the total is taken as 0, giving a green 0.
                double total = _last == null ? 0 : _last.TotalSm;
                string txt = TrayText(total);
                Color c = total < 90 ? CardForm.Green
                         : total < 190 ? CardForm.Amber
                                       : CardForm.Red;
                using (var ic = IconFactory.Create(txt, c, 16))
                using (var bmp = ic.ToBitmap())
                {
                    bmp.Save(Path.Combine(dir, "tray16.png"), ImageFormat.Png);
                    // 8x upscale (128px) for close inspection of pixel glyphs
                    using (var big = new Bitmap(128, 128, PixelFormat.Format32bppArgb))
                    {
                        using (var g = Graphics.FromImage(big))
                        {
                            // Nearest-neighbour with a half-pixel offset maps each source pixel to
                            // an exact 8×8 block instead of blurring or shifting it.
                            g.InterpolationMode = InterpolationMode.NearestNeighbor;
                            g.PixelOffsetMode = PixelOffsetMode.Half;
                            g.DrawImage(bmp, new Rectangle(0, 0, 128, 128));
                        }
                        big.Save(Path.Combine(dir, "tray16-8x.png"), ImageFormat.Png);
                    }
                }
            }
            catch (Exception x) { Paths.Log("iconsnap: " + x.Message); }
        }

        /// <summary>
        /// Setting _exiting first makes pending ApplySample posts return and lets SignalLoop end.
        /// The sampler is stopped before the final history flush. Each step has its own try so one
        /// failure cannot skip the rest. The icon is hidden before disposal so its tray entry goes
        /// away.
        /// </summary>
        private void ExitApp()
        {
            _exiting = true;
            try { _sampler.Stop(); } catch { }
            try { if (_history != null) _history.Flush(true); } catch { }
            try { _promoteTimer.Stop(); } catch { }
            try { _trimTimer.Stop(); } catch { }
            try { if (_stats != null && !_stats.IsDisposed) _stats.Close(); } catch { }
            try { _ni.Visible = false; _ni.Dispose(); } catch { }
            try { if (_icon != null) _icon.Dispose(); } catch { }
            // Setting the event ends SignalLoop's current wait early instead of after its 500 ms
            // timeout.
            try { if (_showEvent != null) _showEvent.Set(); } catch { }
            Application.Exit();
        }
    }
}
