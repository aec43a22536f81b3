/*
 * Abstract request/response link to a device over either USB HID (ConnectionType 0) or BLE
 * (ConnectionType 1). Subclasses supply the device constants through Variable and decode replies
 * in GetEffectiveByte and Resolve. Incoming data flows from the transport into ReceivedMessage,
 * then into those two overrides, which fill the protected command and set SuccessResolve.
 * SendMessageAsync resets that shared state, writes the message in chunks, and polls every 100 ms
 * until SuccessResolve is set or the timeout passes, so only one request should be outstanding at
 * a time. Background tasks for HID discovery and BLE keep-alive run until Dispose cancels the
 * shared token.
 */
using Connection.Class;
using Connection.Class.GATT;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UsbHid;
using UsbHid.USB.Classes.Messaging;

namespace Connection
{
    public abstract class Connection : IDisposable
    {
        #region Private Properties
        private UsbHid.UsbHidDevice hidDevice = null;
        private Bluetooth.GATT.DataMonitor dataMonitor = null;
        #endregion

        #region Protected Properties
        /// <summary>
        /// messageLength, command, SuccessResolve and messageReceiced are the reply state shared
        /// with subclasses. SendMessageAsync clears all of them before each send.
        /// </summary>
        protected int messageLength = 0;
        protected Class.Command command;
        protected bool SuccessResolve = false;
        protected List<byte> messageReceiced = new List<byte>();
        /// <summary>
        /// Restarted on each send and on each received packet, so a reply timeout counts from the
        /// latest traffic rather than from the send.
        /// </summary>
        protected Stopwatch stopwatch = new Stopwatch();
        #endregion

        #region Abstract Properties
        /// <summary>
        /// Constructors read this before the derived constructor body has run, so an override must
        /// not depend on fields set there.
        /// </summary>
        public abstract Variable Variable { get; }
        #endregion

        #region Abstract Func
        /// <summary>
        /// Receives the raw transport bytes and returns the part that Resolve should decode.
        /// </summary>
        protected abstract byte[] GetEffectiveByte(byte[] Bytes);
        /// <summary>
        /// Implementations are expected to set command and SuccessResolve once a full reply is
        /// decoded; that ends the wait in SendMessageAsync early.
        /// </summary>
        protected abstract void Resolve(byte[] Bytes);
        #endregion

        #region Public Properties
        public bool Debug_Print_Send { get; set; }
        public bool Debug_Print_Received { get; set; }
        public bool Debug_Print_ToStreamBuilder { get; set; }

        public StringBuilder Log { get; set; } = new StringBuilder();
        #endregion

        #region Public EventHandlers
        public event ConnectedDelegate OnConnected;
        public event DisConnectedDelegate OnDisConnected;
        public event OnReceivedDelegate OnReceived;
        /// <summary>
        /// Lets a subclass raise OnReceived, for example for unsolicited data that does not answer
        /// a pending request.
        /// </summary>
        public void CallOnReceived(Class.Command Command)
        {
            OnReceived?.Invoke(Command);
        }
        protected event OnOriginDataReceicedDelegate OnOriginDataReceiced;
        #endregion

        #region Property
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true when either the HID device or the
        /// BLE monitor reports a connection.
        /// </summary>
        public bool Connected => hidDevice != null && hidDevice.IsDeviceConnected || dataMonitor != null && dataMonitor.IsConnected;
        public string DevicePath
        {
            get
            {
                // Only the transport matching ConnectionType is read; null while it has no device.
                if (ConnectionType == 0)
                {
                    return hidDevice?.DevicePath;
                }
                return dataMonitor?.DeviceID;
            }
        }
        /// <summary>
        /// Set to 1 only by the BLE constructor. ConnectWithBLE and DisconnectWithBLE throw for any
        /// other value.
        /// </summary>
        public byte ConnectionType { get; private set; } = 0;
        private Stopwatch Stopwatch { get; set; } = new Stopwatch();
        /// <summary>
        /// True while SendMessageAsync is between sending and receiving a reply, so KeepConnect
        /// does not interleave a keep-alive with a request.
        /// </summary>
        private bool IsCommunication { get; set; } = false;
        /// <summary>
        /// Default has an infinite period and no method, so the keep-alive loop ends at once
        /// unless a subclass replaces it in InitBLE.
        /// </summary>
        protected ConnectionKeep ConnectionKeep { get; set; } = new ConnectionKeep(TimeSpan.MaxValue, null);

        /// <summary>
        /// Restarted by every send and every keep-alive, so keep-alives only go out after a full
        /// idle period.
        /// </summary>
        private Stopwatch LastCommandSend { get; set; } = new Stopwatch();

        #endregion

        #region System
        /// <summary>
        /// Cancelled by Dispose to end the WaitConnect and KeepConnect loops.
        /// </summary>
        private readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Never set except by Dispose, so Wait(200) serves as a 200 ms sleep that Dispose can cut
        /// short.
        /// </summary>
        private readonly ManualResetEventSlim ManualResetEventSlim = new ManualResetEventSlim(false);
        #endregion

        #region ctor
        public Connection(string key)
        {
            // A failed key check throws before any transport work starts. After repeated failures,
            // CheckKey has already blocked for several seconds.
            if (!CheckKey.Check(key)) { throw new Exception("Key Fail!"); }
            Stopwatch.Start();
            // The key-only constructor does HID discovery in the background: WaitConnect polls for
            // a device matching Variable.VID and Variable.PID.
            Task.Factory.StartNew(() => { WaitConnect(); }, CancellationTokenSource.Token);
        }
        /// <summary>
        /// Create using HID_Device
        /// </summary>
        public Connection(string key, Class.ConnectedDevice hidDevice)
        {
            if (!CheckKey.Check(key)) { throw new Exception("Key Fail!"); }
            Stopwatch.Start();
            this.hidDevice = hidDevice.UsbHidDevice;
            this.hidDevice.OnConnected += Device_OnConnected;
            this.hidDevice.OnDisConnected += Device_OnDisConnected;
            this.hidDevice.DataReceived += ReceivedMessage;
            // The baud rate feature is written to the device before OnConnected is raised.
            this.hidDevice.SetFeature(Variable.BaudRate);

            // Raised directly because the supplied device is already open and its own connect
            // event may have fired before these subscriptions.
            Device_OnConnected();
        }

        /// <summary>
        /// Create using BLE
        /// </summary>
        public Connection(string key, bool KeepConnection)
        {
            if (!CheckKey.Check(key)) { throw new Exception("Key Fail!"); }
            Stopwatch.Start();
            ConnectionType = 1;// We use BLE
            // InitBLE runs before the keep-alive check, so an override must set ConnectionKeep
            // here for keep-alives to happen.
            InitBLE();
            if (ConnectionKeep.KeepConnectMethod == null)
            {
                Console.WriteLine($"{nameof(ConnectionKeep)} still is a default value.\r\n" +
                    $"You should edit it by override {nameof(InitBLE)}()");
            }
            if (KeepConnection)
            {
                // Started without the cancellation token, but the loop checks it on each pass and
                // stops after Dispose.
                Task.Factory.StartNew(() => { KeepConnect(); });
            }
        }
        #endregion
        #region KeepConnect
        protected virtual void InitBLE()
        {

        }
        /// <summary>
        /// async void: exceptions from the keep-alive method are not observed by any caller. Runs
        /// until Dispose.
        /// </summary>
        private async void KeepConnect()
        {
            if (ConnectionKeep?.KeepConnectMethod == null)
            {
                return;
            }
            while (!CancellationTokenSource.IsCancellationRequested)
            {
                // Example: with a 30 s period, a loop pass 25 s after the last send does nothing;
                // the pass at about 60 s sends a keep-alive, as long as no request is in progress.
                if (LastCommandSend.Elapsed.Ticks > ConnectionKeep.Frequency_KeepConnect.Ticks && !IsCommunication)
                {
                    // Blocks until the BLE monitor reports a connection, so a keep-alive is not
                    // written to a dropped link.
                    dataMonitor?.WaitForConnected();
                    LastCommandSend.Restart();
                    await ConnectionKeep.KeepConnectMethod?.Invoke();
                }
                // The loop wakes once per period, so a keep-alive can go out up to almost two
                // periods after the last send.
                await Task.Delay(ConnectionKeep.Frequency_KeepConnect);
            }
        }
        #endregion
        #region BLE
        /// <summary>
        /// Fire when ConnectionStatus Change
        /// </summary>
        private void DataMonitor_ConnectionStatusChanged(object sender, Bluetooth.GATT.Events.ConnectionStatusChangedEventArgs e)
        {
            // Maps the BLE monitor's status changes onto the same handlers that the HID device
            // uses.
            if (e.IsConnected)
            {
                Device_OnConnected();
            }
            else
            {
                Device_OnDisConnected();
            }
        }
        public async Task<ConnectionResult> ConnectWithBLE(string deviceID, bool TryToPair = false)
        {
            // Also requires Variable.BLE to be set, because its collection and listen
            // characteristic are passed to the connect call.
            if (string.IsNullOrWhiteSpace(deviceID)) { throw new ArgumentNullException(nameof(deviceID)); }
            if (ConnectionType != 1) { throw new Exception("Connection type does not BLE"); }
            // The monitor is created once and reused for later connects. Device_OnDisConnected
            // disposes it and sets it to null, so a later connect builds a fresh one.
            if (dataMonitor == null)
            {
                dataMonitor = new Bluetooth.GATT.DataMonitor();
                dataMonitor.ConnectionStatusChanged += DataMonitor_ConnectionStatusChanged;
                dataMonitor.OnDataReceived += ReceivedMessage;
            }
            return new ConnectionResult(await dataMonitor.ConnectAsync(deviceID, Variable.BLE.BLE_Collection, Variable.BLE.BLE_Characteristics_Listen, TryToPair));
        }

        public async Task<ConnectionResult> Connect_And_PairWithBLE(string deviceID)
        {
            ConnectionResult Result = await ConnectWithBLE(deviceID, true);
            if (Result.IsConnected)
            {
                // Runs only after a successful connect. The pairing state it returns is not used;
                // the caller gets only the connection result.
                await PairingHelper.IsPair(deviceID);
            }
            return Result;
        }
        /// <summary>
        /// Disconnect, but do not unpairing.
        /// </summary>
        public async Task<bool> DisconnectWithBLE(bool DeviceHasDisconnected = false)
        {
            if (ConnectionType != 1) { throw new Exception("Connection type does not BLE"); }
            if (dataMonitor == null)
            {
                return false;
            }
            // Returns false without calling the monitor when it exists but is not connected.
            return dataMonitor != null && dataMonitor.IsConnected && await dataMonitor.DisconnectAsync(DeviceHasDisconnected);
        }
        #endregion BLE
        #region HID
        public void HID_Disconnect()
        {
            if (hidDevice != null)
            {
                hidDevice.Dispose();
            }
        }
        private void WaitConnect()
        {
            while (!CancellationTokenSource.IsCancellationRequested)
            {
                // Discovery runs only while there is no HID device or the current one reports it
                // is not connected.
                if (hidDevice == null || !hidDevice.IsConnect())
                {
                    // The first device matching the VID/PID pair is used. Any others are ignored.
                    var devices = UsbHid.USB.Classes.DeviceDiscovery.FindHidDevices(new VidPidMatcher(Variable.VID, Variable.PID));
                    if (devices.Count > 0)
                    {
                        hidDevice = new UsbHidDevice(devices[0].Key);
                        hidDevice.OnConnected += Device_OnConnected;
                        hidDevice.OnDisConnected += Device_OnDisConnected;
                        hidDevice.DataReceived += ReceivedMessage;
                        hidDevice.SetFeature(Variable.BaudRate);
                        Device_OnConnected();
                    }
                    // Together with the wait below, a pass that has to look for a device sleeps
                    // about 400 ms, and a connected pass sleeps about 200 ms.
                    ManualResetEventSlim.Wait(200);
                }
                ManualResetEventSlim.Wait(200);
            }
        }
        /// <summary>
        /// Unsubscribes before disposal so a disposed device cannot call back; the monitor is
        /// disposed and dropped so the next ConnectWithBLE builds a new one.
        /// </summary>
        protected virtual async void Device_OnDisConnected()
        {
            if (hidDevice != null)
            {
                hidDevice.OnConnected -= Device_OnConnected;
                hidDevice.OnDisConnected -= Device_OnDisConnected;
                hidDevice.DataReceived -= ReceivedMessage;
                hidDevice.Dispose();
            }
            if (dataMonitor != null)
            {
                dataMonitor.OnDataReceived -= ReceivedMessage;
                dataMonitor.ConnectionStatusChanged -= DataMonitor_ConnectionStatusChanged;
                try
                {
                    await dataMonitor.DisconnectAsync(true);
                }
                catch { }
                dataMonitor?.Dispose();
                dataMonitor = null;
            }
            OnDisConnected?.Invoke();
        }
        protected virtual void Device_OnConnected()
        {
            OnConnected?.Invoke();
        }
        #endregion
        /// <summary>
        /// Entry point for both transports. Raw data is logged, raised on OnOriginDataReceiced,
        /// then reduced by GetEffectiveByte and decoded by Resolve.
        /// </summary>
        protected void ReceivedMessage(byte[] data)
        {
            if (Debug_Print_Received)
            {
                string str = "[" + Stopwatch.Elapsed.ToString() + "] Received: " + GlobalFunction.ByteToHexString(data, ",");
                Console.WriteLine(str);
                if (Debug_Print_ToStreamBuilder)
                {
                    Log.AppendLine(str);
                }
            }
            OnOriginDataReceiced?.Invoke(data);
            // Restarting here extends the reply wait in SendMessageAsync every time a packet
            // arrives.
            stopwatch.Restart();
            var bytes = GetEffectiveByte(data);
            Resolve(bytes);
        }
        #region Func
        /// <summary>
        /// Cancellation and the event set come before disposal so WaitConnect wakes and leaves its
        /// loop. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (CancellationTokenSource.IsCancellationRequested) { return; }
            CancellationTokenSource?.Cancel();
            ManualResetEventSlim?.Set();
            CancellationTokenSource.Dispose();
            ManualResetEventSlim.Dispose();
            HID_Disconnect();
            // The BLE disconnect is waited on synchronously, so Dispose blocks until the monitor
            // finishes disconnecting.
            if (dataMonitor != null && dataMonitor.IsConnected)
            {
                dataMonitor?.DisconnectAsync(true).Wait();
            }

            dataMonitor?.Dispose();
            dataMonitor = null;

            hidDevice?.Dispose();
            hidDevice = null;

            // OnDisConnected is raised even when no device was ever connected.
            OnDisConnected?.Invoke();
            // The scanner is static, so disposing any Connection stops the scan shared by all of
            // them.
            BLE_Scanner.StopScan();
        }

        /// <summary>
        /// Hook for subclasses, called after the send is logged and before the reply state is
        /// reset.
        /// </summary>
        protected virtual void Inject_SendMessage()
        {
            return;
        }

        public async Task<Class.Command> SendMessageAsync(Message message, int timeout = -1)
        {
            #region  Debug
            if (Debug_Print_Send)
            {
                string str = "[" + Stopwatch.Elapsed.ToString() + "] Send: " + GlobalFunction.ByteToHexString(message.ByteArray, ",");
                Console.WriteLine(str);
                if (Debug_Print_ToStreamBuilder)
                {
                    Log.AppendLine(str);
                }
            }
            #endregion

            Inject_SendMessage();

            // The reset order matters: state from an earlier reply must be cleared before any
            // chunk goes out, or a stale SuccessResolve would end the wait at once.
            LastCommandSend.Restart();
            IsCommunication = true;
            command = null;
            messageReceiced.Clear();
            messageLength = 0;
            stopwatch.Restart();
            SuccessResolve = false;
            switch (ConnectionType)
            {
                case 0:
                    if (hidDevice != null && hidDevice.IsDeviceConnected)
                    {
                        // Each HID report carries InputReportByteLength - 2 payload bytes. With a
                        // 65-byte report, a 100-byte message goes out as a 63-byte chunk and a
                        // 37-byte chunk zero-padded to 63.
                        for (int i = 0; i < message.ByteArray.Length; i += hidDevice.InputReportByteLength - 2)
                        {
                            byte[] bytes = new byte[hidDevice.InputReportByteLength - 2];
                            Array.Copy(message.ByteArray, i, bytes, 0, Math.Min(bytes.Length, message.ByteArray.Length - i));
                            CommandMessage stringMessage = new CommandMessage((byte)bytes.Length, bytes, hidDevice.InputReportByteLength);
                            hidDevice.SendMessage(stringMessage);
                        }
                    }
                    else
                    {
                        // When the HID device is missing or disconnected, this returns the command
                        // field, which was cleared above, without waiting.
                        return command;
                    }
                    break;
                case 1:
                    if (dataMonitor != null && dataMonitor.IsConnected)
                    {
                        // BLE_PackageLength must be positive, because it is the loop step. With
                        // 20, a 45-byte message makes three writes, the last holding 5 data bytes
                        // and 15 zeros.
                        for (int i = 0; i < message.ByteArray.Length; i += Variable.BLE.BLE_PackageLength)
                        {
                            byte[] bytes = new byte[Variable.BLE.BLE_PackageLength];
                            Array.Copy(message.ByteArray, i, bytes, 0, Math.Min(bytes.Length, message.ByteArray.Length - i));
                            // Each chunk write is awaited before the next starts, so the chunks
                            // arrive in order.
                            await dataMonitor.WriteDeviceInfoAsync(Variable.BLE.BLE_Collection, Variable.BLE.BLE_Characteristics_Write, bytes);
                        }
                    }
                    else
                    {
                        IsCommunication = false;
                        return command;
                    }
                    break;
                default:
                    break;
            }
            // A positive timeout is an explicit limit in milliseconds. Zero or negative hands the
            // limit to WaitForCallBack.
            if (timeout > 0)
            {
                while (stopwatch.Elapsed.TotalMilliseconds <= timeout)
                {
                    if (SuccessResolve)
                    {
                        break;
                    }
                    else
                    {
                        await Task.Delay(100);
                    }
                }
            }
            else
            {
                // WaitForCallBack is called again on each pass, so an override can change the
                // limit or fill command through the ref argument while waiting.
                while (stopwatch.Elapsed.TotalMilliseconds <= WaitForCallBack(message.Command, ref command))
                {
                    if (SuccessResolve)
                    {
                        break;
                    }
                    else
                    {
                        await Task.Delay(100);
                    }
                }
            }
            stopwatch.Stop();
            IsCommunication = false;
            // Returns whatever Resolve left in command, which stays null if no reply was decoded
            // within the limit.
            return command;
        }
        /// <summary>
        /// The default waits 2000 ms for every command. Overrides can choose a limit for each
        /// command byte.
        /// </summary>
        protected virtual int WaitForCallBack(byte Command, ref Class.Command Result)
        {
            return 2000;
        }
        /// <summary>
        /// Runs the async send on the thread pool and blocks the caller until it finishes. The
        /// result is the same command as SendMessageAsync returns.
        /// </summary>
        public Class.Command SendMessage(Message message, int timeout = -1)
        {
            Task<Class.Command> task = Task.Run(() =>
            {
                return SendMessageAsync(message, timeout);
            });
            task.Wait();
            return task.Result;
        }
        #endregion
        #region delegate
        public delegate void ConnectedDelegate();

        public delegate void DisConnectedDelegate();

        protected delegate void OnOriginDataReceicedDelegate(byte[] Command);

        public delegate void OnReceivedDelegate(Class.Command Command);
        #endregion
    }
}
