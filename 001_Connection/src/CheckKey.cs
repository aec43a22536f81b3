/*
 * Gates the library behind a key check done by a native validator DLL. The DLL is loaded from the
 * x86 or x64 folder to match the process bitness. Every Connection constructor calls Check and
 * throws when it returns false. After three or more failed checks in a row, each further failure
 * also blocks the caller for about ten seconds before returning.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Connection
{
    public class CheckKey
    {
        #region DLL
        [DllImport("x86\\KeyValidator.dll", EntryPoint = "Validate")]
        static private extern bool Validate_x86(string key);

        [DllImport("x64\\KeyValidator.dll", EntryPoint = "Validate")]
        static private extern bool Validate_x64(string key);

        static private bool Validate(string key)
        {
            // IntPtr.Size is 8 only in a 64-bit process, which is the case that selects the x64
            // DLL.
            if (IntPtr.Size == 8)
                return Validate_x64(key);
            else
                return Validate_x86(key);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Counts consecutive failures. A successful check resets it to zero; an exception leaves
        /// it unchanged.
        /// </summary>
        static private int FailTry = 0;
        static private DateTime LastCheckKeyTIme = new DateTime(0);
        #endregion

        #region Func
        internal static bool Pass { get; private set; } = false;
        public static bool Check(string key)
        {
            try
            {
                if (Validate(key))
                {
                    FailTry = 0;
                    Pass = true;
                    return true;
                }
                else
                {
                    if (++FailTry >= 3)
                    {
                        // The condition is never true, so SpinUntil blocks for the whole timeout.
                        // That is ten seconds adjusted by the difference of two millisecond
                        // components, which lies between -999 and 999.
                        SpinWait.SpinUntil(() => { return false; }, (int)TimeSpan.FromSeconds(10).TotalMilliseconds - (DateTime.Now.Millisecond - LastCheckKeyTIme.Millisecond));
                    }
                    LastCheckKeyTIme = DateTime.Now;
                    Pass = false;
                    return false;
                }
            }
            catch
            {
                // An exception from the native call, such as a missing DLL, makes Check return
                // false without touching Pass or FailTry.
                return false;
            }
        }
        #endregion
    }
}
