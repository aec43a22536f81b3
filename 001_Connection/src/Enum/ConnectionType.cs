namespace Connection.Enum
{
    /// <summary>
    /// Values of Connection.ConnectionType: 0 USB HID, 1 BLE.
    /// </summary>
    public enum ConnectionType : byte
    {
        HID = 0,
        BLE = 1
    }
}
