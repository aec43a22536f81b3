namespace Connection.Enum
{
    /// <summary>
    /// UART baud rate of the HID bridge; each value is the rate itself, handed to SetFeature.
    /// </summary>
    public enum BaudRate
    {
        _115200 = 115200
    }
}
