using System.Collections.Generic;

namespace WBP_O3.Class
{
    /// <summary>
    /// CBP data of one record (dataRead): the samples before the end group, and the calibration
    /// samples after it.
    /// </summary>
    public class Data
    {
        public Enum.DataFormat Format { get; set; }
        public List<int> CBP { get; set; } = new List<int>();
        public List<int> CalCBP { get; set; } = new List<int>();
    }
}
