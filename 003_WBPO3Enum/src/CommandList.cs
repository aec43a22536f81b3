namespace WBP_O3
{
    /// <summary>
    /// Command codes of the O3; a reply echoes its request's code. ACK shares 0x06 with
    /// userIDWrite, so a user ID write that is not NACKed reads as ACK.
    /// </summary>
    public enum CommandList : byte
    {
        dataReadAll = 0x00,
        dataRead = 0x01,
        DataClear = 0x03,
        userInfoRead = 0x05,
        userIDWrite = 0x06,
        ACK = 0x06,
        settingRead_ABPM = 0x07,
        settingWrite_ABPM = 0x08,
        deviceIDRead = 0x0B,
        timeRead = 0x0C,
        timeWrite = 0x0D,
        settingRead_BPM_Function = 0x10,
        devicDecrypt = 0x11,
        bluetoothnameRead = 0x13,
        NACK = 0x91
    }
}
