using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace LorreTro.Manager.Tools
{
    /// <summary>
    /// Logs an account on for as long as the instance lives. A failed logon throws.
    /// </summary>
    internal sealed class LogonHelper : IDisposable
    {
        public enum LogonType
        {
            Network = 3
        }

        private const int LOGON32_PROVIDER_DEFAULT = 0;

        private IntPtr token;

        /// <param name="user">DOMAIN\user or user@domain.</param>
        public LogonHelper(string user, SecureString password, LogonType type)
        {
            string domainName;
            string userName;
            Utils.GetDomainAndUserName(user, out domainName, out userName);

            // The password is copied to unmanaged memory only for the call, then zeroed and freed.
            IntPtr passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                if (!NativeMethods.LogonUser(userName, domainName, passwordPtr, (int)type, LOGON32_PROVIDER_DEFAULT, out token))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);
            }
        }

        public void Dispose()
        {
            if (token != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(token);
                token = IntPtr.Zero;
            }
        }
    }
}
