/*
 * Feature flags read from one reply byte, from bit 0 (AFib) to bit 7 (RS232) in declaration order.
 * No command writes them back.
 */
namespace WBP_O3.Class
{
    /// <summary>
    /// The monitor's feature bits (settingRead_BPM_Function).
    /// </summary>
    public class Setting_BPM_Function
    {
        public bool AFib { get; set; }
        public bool CBP_algo { get; set; }
        public bool AMPM { get; set; }
        public bool CBP_CL { get; set; }
        public bool AutoTest { get; set; }
        public bool Bluetooth { get; set; }
        public bool UnitKpa { get; set; }
        public bool RS232 { get; set; }
    }
}
