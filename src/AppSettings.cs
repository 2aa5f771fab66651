// SKELETON: to be written by issue 4.
namespace PowerMonitor
{
    internal sealed class AppSettings
    {
        public bool FirstRun;
        public int RetentionDays = 60;
        public int TrayMetric;
        public int IntervalMs = 1000;
        public double MonthlyBudgetYuan;
        public double PricePerKwh = 0.6;
        public string BudgetAlertState = "";
        public void Load() { }
        public void Save() { }
    }
}
