/*
 * Holds the device constants that a Connection subclass supplies. These are the baud rate written
 * to the HID device, the VID/PID pair used for HID discovery, and optional BLE information. The
 * BLE information names the GATT collection, the listen and write characteristics, and the chunk
 * size used when writing. BLE is null unless given, so the BLE connect and send paths need it to
 * be set.
 */
using Connection.Enum;
using System;

namespace Connection
{
    public class Variable
    {
        #region Public Properties
        /// <summary>
        /// Passed to SetFeature on every HID device right after it is opened.
        /// </summary>
        public BaudRate BaudRate { get; private set; }
        public uint VID
        {
            get; private set;
        }
        public uint PID
        {
            get; private set;
        }
        public BLE_Information BLE { get; private set; }
        #endregion
        public Variable(BaudRate baudRate, uint vID, uint pID, BLE_Information BLE_Information = null)
        {
            BaudRate = baudRate;
            VID = vID;
            PID = pID;
            BLE = BLE_Information;
        }
        public class BLE_Information
        {
            /// <summary>
            /// Rejects null, empty or whitespace-only values for all four names with an
            /// ArgumentException. BLE_PackageLength is not checked, though SendMessageAsync needs
            /// it to be positive.
            /// </summary>
            public BLE_Information(string BLEName, string BLE_Collection, string BLE_Characteristics_Listen, string BLE_Characteristics_Write, int BLE_PackageLength = 20)
            {
                if (string.IsNullOrWhiteSpace(BLEName)) { throw new ArgumentException("message", nameof(BLEName)); }
                if (string.IsNullOrWhiteSpace(BLE_Collection)) { throw new ArgumentException("message", nameof(BLE_Collection)); }
                if (string.IsNullOrWhiteSpace(BLE_Characteristics_Listen)) { throw new ArgumentException("message", nameof(BLE_Characteristics_Listen)); }
                if (string.IsNullOrWhiteSpace(BLE_Characteristics_Write)) { throw new ArgumentException("message", nameof(BLE_Characteristics_Write)); }
                this.BLEName = BLEName;
                this.BLE_Collection = BLE_Collection;
                this.BLE_Characteristics_Listen = BLE_Characteristics_Listen;
                this.BLE_Characteristics_Write = BLE_Characteristics_Write;
                // The constructor assigns every property, replacing the initializer values below.
                this.BLE_PackageLength = BLE_PackageLength;
            }

            public string BLEName { get; private set; }

            public string BLE_Collection { get; private set; }

            public string BLE_Characteristics_Listen { get; private set; } = "65521";
            public string BLE_Characteristics_Write { get; private set; } = "65522";
            public int BLE_PackageLength { get; private set; } = 20;
        }
    }
}
