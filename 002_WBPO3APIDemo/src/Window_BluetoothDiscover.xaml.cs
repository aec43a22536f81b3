/*
 * Lists the BLE devices that BLE_Scanner reports while the window is open, and hands back a chosen
 * action and device ID when one of the action buttons closes it. Scanning starts on Loaded and
 * stops on Closed. The add and remove callbacks switch to the UI thread before they touch the list
 * box. A caller reads BLEAction and BLE_ID after the window has closed. Closing it any other way
 * leaves BLEAction at None and BLE_ID null.
 */
namespace WBP_O3_API_Demo
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Connection;
    using Connection.Class.GATT;

    /// <summary>
    /// 掃描藍芽裝置，選擇後回傳要做的動作(BLEAction)與裝置 ID(BLE_ID)
    /// </summary>
    public partial class Window_BluetoothDiscover : Window
    {
        public BLEAction BLEAction { get; private set; } = BLEAction.None;
        public string BLE_ID { get; private set; }

        public Window_BluetoothDiscover()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handlers are attached before the scan starts, so devices reported once scanning
            // begins reach the list.
            BLE_Scanner.DeviceAdded += BLE_Scanner_DeviceAdded;
            BLE_Scanner.DeviceRemoved += BLE_Scanner_DeviceRemoved;
            BLE_Scanner.InitScan();
            BLE_Scanner.StartScan();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The handlers are removed only after the scan stops, so the scanner no longer calls
            // into the closed window.
            BLE_Scanner.StopScan();
            BLE_Scanner.DeviceAdded -= BLE_Scanner_DeviceAdded;
            BLE_Scanner.DeviceRemoved -= BLE_Scanner_DeviceRemoved;
        }

        //掃描事件可能不在 UI 執行緒
        private void BLE_Scanner_DeviceAdded(object sender, DeviceAddedEventArgs e)
        {
            this.Dispatcher.Invoke(() => listBox_Devices.Items.Add(e.Device));
        }

        private void BLE_Scanner_DeviceRemoved(object sender, DeviceRemovedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // ToList copies the matches first, because removing from Items while it is being
                // enumerated would throw. Every entry with that Id is removed, so duplicates go
                // too.
                foreach (var device in listBox_Devices.Items.OfType<WatcherDevice>().Where(x => x.Id == e.Device.Id).ToList())
                {
                    listBox_Devices.Items.Remove(device);
                }
            });
        }

        private void ListBox_Devices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The action buttons are usable only while a device is selected. If nothing is
            // selected, the ?. in Action_Click still yields a null ID.
            panel_DeviceActions.IsEnabled = listBox_Devices.SelectedItem != null;
        }

        private void Action_Click(object sender, RoutedEventArgs e)
        {
            // Each action button's Tag must hold a BLEAction value; a Tag of any other type makes
            // this cast throw.
            BLEAction = (BLEAction)((Button)sender).Tag;
            BLE_ID = (listBox_Devices.SelectedItem as WatcherDevice)?.Id;
            Close();
        }
    }
}
