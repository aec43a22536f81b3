/*
 * Passes pairing requests to the BLE library's pairing helper, using device ID strings. The pair
 * and unpair results are reduced to this library's PairingResult, which keeps only the Status
 * text, and the pairing check is passed through unchanged. Connection.Connect_And_PairWithBLE uses
 * IsPair after a successful connect.
 */
using Bluetooth.GATT;
using Bluetooth.GATT.Schema;
using Connection.Class.GATT;
using System;
using System.Threading.Tasks;

namespace Connection
{
    /// <summary>
    /// Helper class for pairing with a device.
    /// </summary>
    public class PairingHelper
    {
        public static async Task<PairingResult> UnpairDeviceAsync(string deviceID)
        {
            return new PairingResult((await Bluetooth.GATT.PairingHelper.UnpairDeviceAsync(deviceID)).Status);
        }
        public static async Task<PairingResult> PairDeviceAsync(string deviceID)
        {
            return new PairingResult((await Bluetooth.GATT.PairingHelper.PairDeviceAsync(deviceID)).Status);
        }
        public static async Task<bool> IsPair(string deviceID)
        {
            return await Bluetooth.GATT.PairingHelper.IsPair(deviceID);
        }
    }
}
