namespace WBP_O3.Class
{
    /// <summary>
    /// One history record of dataReadAll; Index is its 1-based position, the index dataRead asks for.
    /// </summary>
    public class MData
    {
        public int Index { get; set; }
        public byte Condition { get; set; }
        public int CSBP { get; set; }
    }
}
