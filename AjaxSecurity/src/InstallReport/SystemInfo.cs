namespace AjaxSecurity.InstallReport
{
    /// <summary>
    /// Where the driver runs, shown at the top of the installation report.
    /// </summary>
    public class SystemInfo
    {
        public string Runtime { get; set; }

        public string ProgramSlot { get; set; }

        public string DevicePlatform { get; set; }

        public string Hardware { get; set; }
    }

    /// <summary>
    /// Runtime figures of the daily log entry.
    /// </summary>
    public class RuntimeSystemInfo
    {
        public string StartTime { get; set; }

        public string Uptime { get; set; }

        public string CpuUsage { get; set; }

        public string RamUsagePercent { get; set; }
    }
}
