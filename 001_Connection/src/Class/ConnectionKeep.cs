/*
 * Pairs a keep-alive period with the async method that Connection.KeepConnect invokes at most once
 * per period while no send is in progress.
 */
using System;
using System.Threading.Tasks;

namespace Connection.Class
{
    public class ConnectionKeep
    {
        public ConnectionKeep(TimeSpan frequency_KeepConnect, Func<Task> keepConnectMethod)
        {
            Frequency_KeepConnect = frequency_KeepConnect;
            KeepConnectMethod = keepConnectMethod;
        }

        public TimeSpan Frequency_KeepConnect { get; private set; }

        /// <summary>
        /// When this is null, KeepConnect returns at once, so no keep-alive loop runs.
        /// </summary>
        public Func<Task> KeepConnectMethod { get; private set; } = null;
    }
}
