/*
 * Plain holder for the ABPM settings. Parse fills it from nine reply bytes, and settingWrite_ABPM
 * packs it back into 15 bytes.
 */
namespace WBP_O3.Class
{
    /// <summary>
    /// ABPM settings, read with settingRead_ABPM and written with settingWrite_ABPM.
    /// </summary>
    public class Setting_ABPM
    {
        public int ABPMStart_1 { get; set; }
        public int ABPMEnd_1 { get; set; }
        public int ABPMInt_1 { get; set; }
        public int ABPMInt_2 { get; set; }
        /// <summary>
        /// Sent as two bytes, big-endian, so the range is 0 to 65535. Every other int field is sent
        /// as one byte and loses its high bits above 255.
        /// </summary>
        public int HI_infPressure { get; set; }
        /// <summary>
        /// These four flags are bits 3 to 0 of one byte, in declaration order.
        /// </summary>
        public bool CBP_zone2_meas_off { get; set; }
        public bool CBP_zone1_meas_off { get; set; }
        public bool SW_SEL_silent { get; set; }
        public bool SW_checkhide { get; set; }
        public int CBPInt_1 { get; set; }
        public int CBPInt_2 { get; set; }
    }
}
