/*
 * Holds the userInfoRead reply as WBP_O3.Parse builds it from fixed byte offsets.
 */
using System;

namespace WBP_O3.Class
{
    /// <summary>
    /// User ID and firmware details (userInfoRead).
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// At most 30 ASCII characters; the trailing zero padding is trimmed.
        /// </summary>
        public string UserID { get; set; }
        public int ProtocolID { get; set; }
        public int MaxMemory { get; set; }
        public bool IHB { get; set; }
        public string FMVersion { get; set; }
        /// <summary>
        /// Only a date: the year is 2000 plus one byte, so it runs from 2000 to 2255.
        /// </summary>
        public DateTime FMDate { get; set; }
        public bool CBP { get; set; }
        /// <summary>
        /// Volts.
        /// </summary>
        public double BatteryVoltage { get; set; }
        public Enum.arrhythmiaDisplay arrhythmiaDisplay { get; set; }
        public bool Afib { get; set; }
    }
}
