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
}
