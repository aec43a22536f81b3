namespace WBP_O3.Class
{
    /// <summary>
    /// Device ID and counters (deviceIDRead). ErrorCount holds the count of error 0 to 15 at that
    /// index.
    /// </summary>
    public class DeviceID_and_Info
    {
        public string DeviceID { get; set; }
        public string ConnectType { get; set; }
        public int MeasurementCount { get; set; }
        public int[] ErrorCount { get; set; } = new int[16];
    }
}
