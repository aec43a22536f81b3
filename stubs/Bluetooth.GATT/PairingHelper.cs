// Stand-in for Bluetooth.GATT.PairingHelper (Windows-only, on no registry): pairs and unpairs
// devices plugged into BleRadio; the radio remembers the pairing per device id.
using System.Threading.Tasks;
using Bluetooth.GATT.Schema;

namespace Bluetooth.GATT
{
    public static class PairingHelper
    {
        public static Task<PairResult> PairDeviceAsync(string deviceID)
        {
            string status = BleRadio.Find(deviceID) == null ? "Failed" : BleRadio.SetPaired(deviceID, true) ? "Paired" : "AlreadyPaired";
            return Task.FromResult(new PairResult { Status = status });
        }

        public static Task<PairResult> UnpairDeviceAsync(string deviceID)
        {
            string status = BleRadio.SetPaired(deviceID, false) ? "Unpaired" : "AlreadyUnpaired";
            return Task.FromResult(new PairResult { Status = status });
        }

        public static Task<bool> IsPair(string deviceID) => Task.FromResult(BleRadio.IsPaired(deviceID));
    }
}
