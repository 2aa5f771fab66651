/*
 * Keeps power history in two CSV files, one with per-minute buckets and one with per-boot
 * sessions. HistoryStore.AddSample folds each reading into the bucket for its minute and into the
 * session for the current boot, all under one lock. Flush persists both periodically, appending
 * new buckets or rewriting the whole file when existing ones changed. Load must run before
 * AddSample, because it reads both files, drops entries older than the retention period and
 * creates or resumes the current session. Query methods hand the dashboard copies of buckets and
 * sums of watt-hours for today or a month.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PowerMonitor
{
    /// <summary>
    /// 历史分钟聚合:CPU/GPU/总功率均值、开关机会话汇总;按开机分段。
    /// </summary>
    sealed class HistoryBucket
    {
        /// <summary>
        /// Ts is the minute the bucket covers, with seconds zeroed. MaxW and MinW start at the
        /// opposite extremes so the first sample sets both.
        /// </summary>
        public DateTime Ts;
        public double SumW, MaxW = double.MinValue, MinW = double.MaxValue;
        public int N;                 // 样本总数
        public double SumCpu, SumGpu, SumPlat, Weight, EnergyWh; // 加权 Wh,采样间隔用 0<dt≤30s 逐点计入
        public double CpuEnergyWh, GpuEnergyWh, PlatEnergyWh;
        public int NCpu, NGpu;

        /// <summary>
        /// Each average divides by its own count: CPU and GPU count only samples where that reading
        /// was present, while total and platform use N.
        /// </summary>
        public double Avg { get { return N > 0 ? SumW / N : 0; } }
        public double AvgCpu { get { return NCpu > 0 ? SumCpu / NCpu : 0; } }
        public double AvgGpu { get { return NGpu > 0 ? SumGpu / NGpu : 0; } }
        public double AvgPlat { get { return N > 0 ? SumPlat / N : 0; } }
        /// <summary>功率积分耗电量(Wh)。旧数据无字段时退化为均值×时长</summary>
        public double Wh { get { return EnergyWh > 0 ? EnergyWh : (N > 0 && Weight > 0 ? Avg * Weight / 60.0 : 0); } }
        /// <summary>
        /// The per-component energies fall back the same way as Wh, to average watts times Weight
        /// (minutes) divided by 60; for example, 30 W with Weight 1 gives 0.5 Wh.
        /// </summary>
        public double CpuWh { get { return CpuEnergyWh > 0 ? CpuEnergyWh : (NCpu > 0 && Weight > 0 ? AvgCpu * Weight / 60.0 : 0); } }
        public double GpuWh { get { return GpuEnergyWh > 0 ? GpuEnergyWh : (NGpu > 0 && Weight > 0 ? AvgGpu * Weight / 60.0 : 0); } }
        public double PlatWh { get { return PlatEnergyWh > 0 ? PlatEnergyWh : (N > 0 && Weight > 0 ? AvgPlat * Weight / 60.0 : 0); } }

        /// <summary>
        /// A negative cpu or gpu marks a missing reading, which is left out of that sum and count.
        /// Energy and Weight only grow when 0 &lt; dtSec ≤ 30, so a longer gap still counts toward
        /// the averages but adds no energy. Example: total 40 W with dtSec 2 adds 40×2/3600 ≈
        /// 0.0222 Wh and 2/60 ≈ 0.0333 to Weight.
        /// </summary>
        public void Add(double total, double cpu, double gpu, double plat, double dtSec)
        {
            SumW += total; N++;
            if (total > MaxW) MaxW = total;
            if (total < MinW) MinW = total;
            if (cpu >= 0) { SumCpu += cpu; NCpu++; }
            if (gpu >= 0) { SumGpu += gpu; NGpu++; }
            SumPlat += plat;
            if (dtSec > 0 && dtSec <= 30)
            {
                Weight += dtSec / 60.0; EnergyWh += total * dtSec / 3600.0;
                if (cpu >= 0) CpuEnergyWh += cpu * dtSec / 3600.0;
                if (gpu >= 0) GpuEnergyWh += gpu * dtSec / 3600.0;
                PlatEnergyWh += plat * dtSec / 3600.0;
            }
        }
        /// <summary>
        /// Energy is merged through the Wh properties rather than the raw fields, so a bucket
        /// without stored energy contributes its average-times-duration estimate. The N check keeps
        /// the 0 that ToLine writes for an empty bucket from becoming MinW.
        /// </summary>
        public void MergeFrom(HistoryBucket o)
        {
            SumW += o.SumW; N += o.N;
            if (o.MaxW > MaxW) MaxW = o.MaxW;
            if (o.MinW < MinW && o.N > 0) MinW = o.MinW;
            SumCpu += o.SumCpu; NCpu += o.NCpu;
            SumGpu += o.SumGpu; NGpu += o.NGpu;
            SumPlat += o.SumPlat; Weight += o.Weight; EnergyWh += o.Wh;
            CpuEnergyWh += o.CpuWh; GpuEnergyWh += o.GpuWh; PlatEnergyWh += o.PlatWh;
        }

        const string Fmt = "yyyy-MM-dd HH:mm";
        /// <summary>
        /// Writes 15 comma-separated fields in invariant culture, so Parse reads them back
        /// regardless of the system locale. An empty bucket writes 0 for max and min instead of the
        /// starting extremes.
        /// </summary>
        public string ToLine()
        {
            return string.Join(",", new string[] {
                Ts.ToString(Fmt, CultureInfo.InvariantCulture),
                SumW.ToString("0.###", CultureInfo.InvariantCulture),
                N.ToString(CultureInfo.InvariantCulture),
                (N > 0 ? MaxW : 0).ToString("0.###", CultureInfo.InvariantCulture),
                (N > 0 ? MinW : 0).ToString("0.###", CultureInfo.InvariantCulture),
                SumCpu.ToString("0.###", CultureInfo.InvariantCulture),
                NCpu.ToString(CultureInfo.InvariantCulture),
                SumGpu.ToString("0.###", CultureInfo.InvariantCulture),
                NGpu.ToString(CultureInfo.InvariantCulture),
                SumPlat.ToString("0.###", CultureInfo.InvariantCulture),
                EnergyWh.ToString("0.#####", CultureInfo.InvariantCulture),
                CpuEnergyWh.ToString("0.#####", CultureInfo.InvariantCulture),
                GpuEnergyWh.ToString("0.#####", CultureInfo.InvariantCulture),
                PlatEnergyWh.ToString("0.#####", CultureInfo.InvariantCulture),
                Weight.ToString("0.####", CultureInfo.InvariantCulture)
            });
        }

        /// <summary>
        /// Returns null when there are fewer than 10 fields or when the time, SumW or N fail to
        /// parse. The remaining fields are parsed best-effort and become 0 on failure.
        /// </summary>
        public static HistoryBucket Parse(string line)
        {
            string[] p = line.Split(',');
            if (p.Length < 10) return null;
            var b = new HistoryBucket();
            DateTime t;
            if (!DateTime.TryParseExact(p[0], Fmt, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)) return null;
            b.Ts = t;
            double d; int i;
            if (!double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return null;
            b.SumW = d;
            if (!int.TryParse(p[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return null;
            b.N = i;
            double.TryParse(p[3], NumberStyles.Float, CultureInfo.InvariantCulture, out b.MaxW);
            double.TryParse(p[4], NumberStyles.Float, CultureInfo.InvariantCulture, out b.MinW);
            double.TryParse(p[5], NumberStyles.Float, CultureInfo.InvariantCulture, out b.SumCpu);
            int.TryParse(p[6], NumberStyles.Integer, CultureInfo.InvariantCulture, out b.NCpu);
            double.TryParse(p[7], NumberStyles.Float, CultureInfo.InvariantCulture, out b.SumGpu);
            int.TryParse(p[8], NumberStyles.Integer, CultureInfo.InvariantCulture, out b.NGpu);
            double.TryParse(p[9], NumberStyles.Float, CultureInfo.InvariantCulture, out b.SumPlat);
            // Lines with 10 to 13 fields carry no stored energy, so the Wh properties fall back to
            // averages times Weight.
            if (p.Length >= 14) {
                double.TryParse(p[10], NumberStyles.Float, CultureInfo.InvariantCulture, out b.EnergyWh);
                double.TryParse(p[11], NumberStyles.Float, CultureInfo.InvariantCulture, out b.CpuEnergyWh);
                double.TryParse(p[12], NumberStyles.Float, CultureInfo.InvariantCulture, out b.GpuEnergyWh);
                double.TryParse(p[13], NumberStyles.Float, CultureInfo.InvariantCulture, out b.PlatEnergyWh);
            }
            // Without a 15th field, Weight 1 treats the bucket as one full minute; for example, a
            // 60 W average then yields 1 Wh.
            if (p.Length >= 15)
                double.TryParse(p[14], NumberStyles.Float, CultureInfo.InvariantCulture, out b.Weight);
            else b.Weight = 1; // 旧格式无累计时间
            return b;
        }
    }

    sealed class HistorySession
    {
        public string Id = "";          // yyyyMMddHHmm(开机时刻)
        public DateTime Boot;
        public DateTime First, Last;    // 数据实际有记录的起止
        public double Wh, PeakW;
        public double CpuWh, GpuWh, PlatWh;
        public DateTime PeakAt;
        /// <summary>
        /// Samples counts only readings whose interval was accepted for energy, not every reading.
        /// </summary>
        public long Samples;

        /// <summary>会话区段平均功率(W),由累计 Wh 与记录时长推出</summary>
        public double AvgW
        {
            get
            {
                // A span of 0.033 h (about two minutes) or less returns 0 instead of dividing by a
                // tiny span; for example, 12 Wh from First to Last over 3 hours gives 4 W.
                double sp = (Last - First).TotalHours;
                return sp > 0.033 ? Wh / sp : 0;
            }
        }
        /// <summary>
        /// Runs from boot to the last recorded sample, and is clamped to zero if Last falls before
        /// Boot.
        /// </summary>
        public TimeSpan Uptime { get { return Last > Boot ? Last - Boot : TimeSpan.Zero; } }

        /// <summary>
        /// Eleven fields, with timestamps to the second in invariant culture, in the order Parse
        /// expects.
        /// </summary>
        public string ToLine()
        {
            return string.Join(",", new string[] {
                Id,
                Boot.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                First.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                Last.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                Wh.ToString("0.###", CultureInfo.InvariantCulture),
                CpuWh.ToString("0.###", CultureInfo.InvariantCulture),
                GpuWh.ToString("0.###", CultureInfo.InvariantCulture),
                PlatWh.ToString("0.###", CultureInfo.InvariantCulture),
                PeakW.ToString("0.###", CultureInfo.InvariantCulture),
                PeakAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                Samples.ToString(CultureInfo.InvariantCulture) });
        }

        /// <summary>
        /// Unlike bucket parsing, any malformed field rejects the whole line and returns null.
        /// </summary>
        public static HistorySession Parse(string line)
        {
            string[] p = line.Split(',');
            if (p.Length < 11) return null;
            var s = new HistorySession();
            s.Id = p[0];
            try
            {
                s.Boot = DateTime.ParseExact(p[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                s.First = DateTime.ParseExact(p[2], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                s.Last = DateTime.ParseExact(p[3], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                s.Wh = double.Parse(p[4], CultureInfo.InvariantCulture);
                s.CpuWh = double.Parse(p[5], CultureInfo.InvariantCulture);
                s.GpuWh = double.Parse(p[6], CultureInfo.InvariantCulture);
                s.PlatWh = double.Parse(p[7], CultureInfo.InvariantCulture);
                s.PeakW = double.Parse(p[8], CultureInfo.InvariantCulture);
                s.PeakAt = DateTime.ParseExact(p[9], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                s.Samples = long.Parse(p[10], CultureInfo.InvariantCulture);
            }
            catch { return null; }
            return s;
        }
    }

    sealed class HistoryStore
    {
        /// <summary>
        /// Milliseconds since the system started, used to derive the boot time.
        /// </summary>
        [DllImport("kernel32.dll")] static extern ulong GetTickCount64();

        public string Dir { get; private set; }
        public DateTime BootTime { get; private set; }

        readonly object _lock = new object();
        readonly List<HistoryBucket> _buckets = new List<HistoryBucket>(); // 按 Ts 升序
        /// <summary>
        /// Ordered by Boot after loading. Entries are shared with callers of Sessions, not copied.
        /// </summary>
        readonly List<HistorySession> _sessions = new List<HistorySession>();
        /// <summary>
        /// The bucket for the minute being filled, cached so that samples within the same minute
        /// skip the search.
        /// </summary>
        HistoryBucket _cur;
        /// <summary>
        /// The record for the current boot. It stays null until Load runs, so AddSample requires
        /// Load first.
        /// </summary>
        HistorySession _session;
        /// <summary>
        /// MinValue makes the first Flush write both files.
        /// </summary>
        DateTime _lastFlush = DateTime.MinValue, _lastFlushSession = DateTime.MinValue;
        int _written; // _buckets 中已写入 CSV 的前缀长度(之后的以追加方式写入)
        bool _rewriteAll; // 保留期清理 / 续记已有桶:全量重写

        /// <summary>
        /// Buckets and sessions older than RetentionDays are dropped in Load. SessionKeep caps how
        /// many sessions are kept when loading.
        /// </summary>
        public int RetentionDays = 60;
        public int SessionKeep = 400;

        public HistoryStore()
        {
            Dir = Path.Combine(Paths.ConfigDir, "history");
            // A failure to create the folder is ignored; later writes then fail and are logged.
            try { if (!Directory.Exists(Dir)) Directory.CreateDirectory(Dir); } catch { }

            // 开机时刻:TickCount64 即自上次启动的毫秒数
            DateTime now = DateTime.Now;
            ulong tc = 0; try { tc = GetTickCount64(); } catch { }
            // For example, a tick count of 3,600,000 puts BootTime one hour before now.
            BootTime = tc > 0 ? now.AddMilliseconds(-(double)tc) : now;
            if ((now - BootTime).TotalDays > 90) BootTime = now; // 异常,按当前
        }

        string BucketFile { get { return Path.Combine(Dir, "power-minutes.csv"); } }
        string SessionFile { get { return Path.Combine(Dir, "sessions.csv"); } }

        public void Load()
        {
            lock (_lock)
            {
                LoadBuckets();
                LoadSessions();
                // 清理过期
                DateTime cutoff = DateTime.Now.AddDays(-RetentionDays);
                // Order matters here. After both files are read, expired buckets are removed; if
                // any were dropped, _rewriteAll makes the next flush rewrite the file without them
                // instead of appending.
                int before = _buckets.Count;
                _buckets.RemoveAll(b => b.Ts < cutoff);
                if (_buckets.Count != before) _rewriteAll = true;
                _written = _buckets.Count; // 加载后的状态与文件一致,后续仅追加
                // Sessions are pruned against the same cutoff by boot time. No flag is needed
                // because WriteSessions always rewrites the whole file.
                _sessions.RemoveAll(x => x.Boot < cutoff);

                // 本次开机的会话记录:同一开机时刻(分钟粒度)的会被累加
                string sid = BootTime.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
                // The Id is the boot time at minute resolution, so restarting the program during
                // the same boot resumes the saved session and keeps adding to its totals.
                foreach (var s in _sessions) if (s.Id == sid) { _session = s; break; }
                if (_session == null)
                {
                    // A new session starts with First and Last at now. Adding it to _sessions lets
                    // the next WriteSessions persist it.
                    _session = new HistorySession { Id = sid, Boot = BootTime, First = DateTime.Now, Last = DateTime.Now };
                    _sessions.Add(_session);
                }
            }
        }

        /// <summary>
        /// Lines under 8 characters and buckets with no samples are skipped. The sort restores
        /// ascending Ts, which the binary search in FindBucket and the early exits in TodayWh and
        /// MonthWh rely on. An exception is logged and keeps whatever was read before it.
        /// </summary>
        void LoadBuckets()
        {
            try
            {
                if (!File.Exists(BucketFile)) return;
                foreach (string ln in File.ReadAllLines(BucketFile))
                {
                    if (ln.Length < 8) continue;
                    var b = HistoryBucket.Parse(ln);
                    if (b != null && b.N > 0) _buckets.Add(b);
                }
                _buckets.Sort((a, c) => a.Ts.CompareTo(c.Ts));
            }
            catch (Exception ex) { Paths.Log("history load buckets: " + ex.Message); }
        }

        /// <summary>
        /// After sorting by boot time, the oldest sessions are dropped first until at most
        /// SessionKeep remain.
        /// </summary>
        void LoadSessions()
        {
            try
            {
                if (!File.Exists(SessionFile)) return;
                foreach (string ln in File.ReadAllLines(SessionFile))
                {
                    if (ln.Length < 10) continue;
                    var x = HistorySession.Parse(ln);
                    if (x != null) _sessions.Add(x);
                }
                _sessions.Sort((a, b) => a.Boot.CompareTo(b.Boot));
                while (_sessions.Count > SessionKeep) _sessions.RemoveAt(0);
            }
            catch (Exception ex) { Paths.Log("history load sessions: " + ex.Message); }
        }

        /// <summary>采样入库:计入当前分钟桶与本次开机会话</summary>
        public void AddSample(Reading r, double dtSec)
        {
            lock (_lock)
            {
                DateTime m = r.Time;
                double total = r.TotalSm;
                double cpu = r.CpuOk ? r.CpuSm : -1;
                double gpu = r.GpuOk ? r.GpuSm : -1;
                double plat = r.PlatformW;
                // Truncating to the minute gives the bucket key; for example, a reading at
                // 14:05:47 goes into the 14:05 bucket.
                m = new DateTime(m.Year, m.Month, m.Day, m.Hour, m.Minute, 0);
                if (_cur == null || _cur.Ts != m)
                {
                    // 历史里已有同分钟桶时续记
                    _cur = FindBucket(m);
                    // Reusing an existing bucket changes a line that may already be in the file,
                    // so a full rewrite is requested. A new bucket is appended at the end, which
                    // keeps the list ascending only while sample times do not go backwards.
                    if (_cur == null) { _cur = new HistoryBucket { Ts = m }; _buckets.Add(_cur); }
                    else _rewriteAll = true;
                }
                _cur.Add(total, cpu, gpu, plat, dtSec);
                // 会话耗电:三路均积分,供看板展示能耗结构
                if (dtSec > 0 && dtSec <= 30)
                {
                    // Session energy follows the same 0 to 30 second interval rule as the bucket,
                    // so bucket and session totals grow together. CPU and GPU energy are added
                    // only when that reading is present.
                    _session.Wh += total * dtSec / 3600.0;
                    if (r.CpuOk) _session.CpuWh += cpu * dtSec / 3600.0;
                    if (r.GpuOk) _session.GpuWh += gpu * dtSec / 3600.0;
                    _session.PlatWh += plat * dtSec / 3600.0;
                    _session.Samples++;
                }
                // Last and the peak are updated on every sample, including ones whose interval was
                // outside the accepted range.
                _session.Last = r.Time;
                if (total > _session.PeakW) { _session.PeakW = total; _session.PeakAt = r.Time; }
            }
        }

        /// <summary>
        /// Binary search over buckets in ascending Ts. It returns null when no bucket has that
        /// minute and is called with the lock already held by AddSample.
        /// </summary>
        HistoryBucket FindBucket(DateTime minute)
        {
            int lo = 0, hi = _buckets.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2, c = _buckets[mid].Ts.CompareTo(minute);
                if (c == 0) return _buckets[mid];
                if (c < 0) lo = mid + 1; else hi = mid - 1;
            }
            return null;
        }

        /// <summary>定期持久化;force=关机时强制写入</summary>
        public void Flush(bool force)
        {
            lock (_lock)
            {
                DateTime now = DateTime.Now;
                // Buckets are written at most once a minute unless forced or a rewrite is pending,
                // in which case the write happens on the next call. Sessions are written at most
                // every 30 seconds.
                if (force || _rewriteAll || (now - _lastFlush).TotalSeconds >= 60) { _lastFlush = now; WriteBuckets(force); }
                if (force || (now - _lastFlushSession).TotalSeconds >= 30) { _lastFlushSession = now; WriteSessions(); }
            }
        }

        /// <summary>
        /// A rewrite replaces the file with every bucket; otherwise only buckets past _written are
        /// appended. Unless forced, the minute still being filled (_cur, the last bucket) is left
        /// for a later call, so its line is written once it is complete. If writing throws,
        /// _written and _rewriteAll stay unchanged, so the next call tries again.
        /// </summary>
        void WriteBuckets(bool force)
        {
            try {
                int n = _buckets.Count;
                if (!force && n > 0 && _buckets[n - 1] == _cur) n--;
                var sb = new StringBuilder();
                if (_rewriteAll) {
                    // 全量重写
                    for (int i = 0; i < n; i++) sb.AppendLine(_buckets[i].ToLine());
                    File.WriteAllText(BucketFile, sb.ToString(), Encoding.UTF8);
                    _written = n; _rewriteAll = false;
                } else {
                    // 仅追加尚未写入的桶
                    if (n <= _written) return;
                    for (int i = _written; i < n; i++) sb.AppendLine(_buckets[i].ToLine());
                    File.AppendAllText(BucketFile, sb.ToString(), Encoding.UTF8);
                    _written = n;
                }
            }
            catch (Exception ex) { Paths.Log("history write buckets: " + ex.Message); }
        }

        /// <summary>
        /// Always rewrites the whole sessions file, because the current session's totals change in
        /// place.
        /// </summary>
        void WriteSessions()
        {
            try
            {
                var sb = new StringBuilder();
                for (int i = 0; i < _sessions.Count; i++) sb.AppendLine(_sessions[i].ToLine());
                File.WriteAllText(SessionFile, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex) { Paths.Log("history write sessions: " + ex.Message); }
        }

        // ---------- 查询(看板用) ----------

        /// <summary>本次开机的会话对象</summary>
        public HistorySession Current { get { lock (_lock) return _session; } }
        public DateTime Boot { get { return BootTime; } }

        /// <summary>指定时刻以来的分钟桶副本(含当前分钟)</summary>
        public List<HistoryBucket> BucketsSince(DateTime from)
        {
            // Returns clones, so callers can read them outside the lock. _cur is normally already
            // in _buckets, so the last check adds it only when the final copied bucket is a
            // different minute.
            lock (_lock)
            {
                var list = new List<HistoryBucket>();
                for (int i = 0; i < _buckets.Count; i++)
                    if (_buckets[i].Ts >= from) list.Add(Clone(_buckets[i]));
                if (_cur != null && _cur.Ts >= from)
                {
                    if (list.Count == 0 || list[list.Count - 1].Ts != _cur.Ts) list.Add(Clone(_cur));
                }
                return list;
            }
        }

        /// <summary>
        /// Clones every stored bucket. Unlike BucketsSince, it does not handle _cur separately.
        /// </summary>
        public List<HistoryBucket> AllBuckets()
        {
            lock (_lock)
            {
                var list = new List<HistoryBucket>(_buckets.Count);
                for (int i = 0; i < _buckets.Count; i++) list.Add(Clone(_buckets[i]));
                return list;
            }
        }

        /// <summary>
        /// Copies every field. A field added to HistoryBucket must also be copied here, or the
        /// clones will lose it.
        /// </summary>
        static HistoryBucket Clone(HistoryBucket b)
        {
            return new HistoryBucket { Ts = b.Ts, SumW = b.SumW, MaxW = b.MaxW, MinW = b.MinW, N = b.N,
                SumCpu = b.SumCpu, NCpu = b.NCpu, SumGpu = b.SumGpu, NGpu = b.NGpu, SumPlat = b.SumPlat,
                Weight = b.Weight, EnergyWh = b.EnergyWh, CpuEnergyWh = b.CpuEnergyWh, GpuEnergyWh = b.GpuEnergyWh, PlatEnergyWh = b.PlatEnergyWh };
        }

        /// <summary>
        /// Only the list is copied. The session objects are shared with the store, including the
        /// current one that AddSample keeps changing.
        /// </summary>
        public List<HistorySession> Sessions()
        {
            lock (_lock) { var l = new List<HistorySession>(_sessions.Count); for (int i = 0; i < _sessions.Count; i++) l.Add(_sessions[i]); return l; }
        }

        /// <summary>今日已运行时段累计的耗电量(Wh)</summary>
        public double TodayWh()
        {
            lock (_lock)
            {
                DateTime today = DateTime.Today;
                double sum = 0;
                // Walks back from the newest bucket and stops at the first one before midnight,
                // which relies on ascending order. Old lines contribute through the Wh fallback.
                for (int i = _buckets.Count - 1; i >= 0; i--)
                {
                    var b = _buckets[i];
                    if (b.Ts < today) break; // 升序排列
                    sum += b.Wh;
                }
                return sum;
            }
        }

        public double MonthWh(DateTime anyDay)
        {
            lock (_lock)
            {
                // The month covers [first day, first day of next month); any day in March sums
                // buckets from March 1 00:00 up to but not including April 1. Later buckets are
                // skipped, and the loop ends at the first earlier one.
                DateTime first = new DateTime(anyDay.Year, anyDay.Month, 1), next = first.AddMonths(1);
                double sum = 0;
                for (int i = _buckets.Count - 1; i >= 0; i--) {
                    var b = _buckets[i];
                    if (b.Ts >= next) continue;
                    if (b.Ts < first) break;
                    sum += b.Wh;
                }
                return sum;
            }
        }

        /// <summary>导出 CSV(分钟平均/最大/最小),用于外部图表分析</summary>
        public string ExportCsv()
        {
            // Writes one row per minute with one-decimal averages in invariant culture. The CPU
            // and GPU cells stay empty when that minute had no such reading, and max and min show
            // 0 for a bucket without samples.
            var sb = new StringBuilder();
            sb.AppendLine("时间,平均功率W,最大W,最小W,样本数,平均CPUW,平均GPUW,平台W");
            List<HistoryBucket> all = AllBuckets(); // copies, so the sampler's updates to the current minute don't mix in
            for (int i = 0; i < all.Count; i++)
            {
                var b = all[i];
                sb.AppendLine(string.Join(",", new string[] {
                    b.Ts.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    b.Avg.ToString("0.0", CultureInfo.InvariantCulture),
                    (b.N > 0 ? b.MaxW : 0).ToString("0.0", CultureInfo.InvariantCulture),
                    (b.N > 0 ? b.MinW : 0).ToString("0.0", CultureInfo.InvariantCulture),
                    b.N.ToString(CultureInfo.InvariantCulture),
                    b.NCpu > 0 ? b.AvgCpu.ToString("0.0", CultureInfo.InvariantCulture) : "",
                    b.NGpu > 0 ? b.AvgGpu.ToString("0.0", CultureInfo.InvariantCulture) : "",
                    b.AvgPlat.ToString("0.0", CultureInfo.InvariantCulture) }));
            }
            return sb.ToString();
        }
    }
}
