/*
 * Copies the BLE library's connection outcome into this library's own type, so callers of
 * ConnectWithBLE need no reference to the library schema.
 */
namespace Connection.Class.GATT
{
    public class ConnectionResult
    {
        public ConnectionResult(Bluetooth.GATT.Schema.ConnectionResult connectionResult)
        {
            DeviceId = connectionResult.DeviceId;
            Name = connectionResult.Name;
            IsConnected = connectionResult.IsConnected;
            IsPaired = connectionResult.IsPaired;
            // When HasError is set, ErrorMessage carries the library's text describing the
            // failure.
            HasError = connectionResult.HasError;
            ErrorMessage = connectionResult.ErrorMessage;
        }

        public string DeviceId { get; set; }
        public string Name { get; set; }
        public bool IsConnected { get; set; }
        /// <summary>
        /// Nullable because the library result may leave the pairing state unknown.
        /// </summary>
        public bool? IsPaired { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
    }
}
