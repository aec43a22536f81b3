/*
 * Wraps an already opened HID device so it can be passed to the HID constructor of Connection.
 */
using UsbHid;

namespace Connection.Class
{
    public class ConnectedDevice
    {
        public ConnectedDevice(UsbHidDevice UsbHidDevice)
        {
            this.UsbHidDevice = UsbHidDevice;
        }

        public UsbHid.UsbHidDevice UsbHidDevice { get; set; }
    }
}
