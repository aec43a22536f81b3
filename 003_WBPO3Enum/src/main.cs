namespace WBP_O3.Enum
{
    public enum Decrypt : int
    {
        AFIB = 0x11,
        CBP = 0x12,
        /// <summary>
        /// Equals AFIB | CBP: 0x11 | 0x12 = 0x13.
        /// </summary>
        AFIB_AND_CBP = 0x13,
        NACK = 0x91
    }

    public enum arrhythmiaDisplay : byte
    {
        /// <summary>
        /// Zero, so an unset value shows no indicator.
        /// </summary>
        NONE,
        IHB,
        PAD
    }

    /// <summary>
    /// Condition byte of a history record (dataReadAll).
    /// </summary>
    public enum DataCondition : byte
    {
        /// <summary>
        /// A reading that carries CBP data.
        /// </summary>
        Measured_Anded = 1
    }

    /// <summary>
    /// How much CBP raw data dataRead asks for.
    /// </summary>
    public enum DataFormat : byte
    {
        NoCBPRaw = 0,
        LowCBPRaw = 1,
        FullCBPRaw = 3
    }
}
