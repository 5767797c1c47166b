/*
 * Declares Win32 imports for global memory locking, handle closing, account name translation and
 * logon, and builds a SQL Server search on NetServerEnum. GetServers asks netapi32 for level-100
 * records of the servers flagged as SQL Server, copies each name into a managed array and frees
 * the native buffer in a finally block once the names are copied.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace LorreTro.Manager.Tools
{
    /// <summary>
    /// The library's P/Invoke declarations and the server search built on them.
    /// </summary>
    internal static class NativeMethods
    {
        public enum EXTENDED_NAME_FORMAT
        {
            NameSamCompatible = 2,
            NameUserPrincipal = 8
        }

        private const int NERR_Success = 0;
        /// <summary>
        /// A value of -1 asks NetServerEnum to allocate a buffer big enough for every entry instead
        /// of capping its size.
        /// </summary>
        private const int MAX_PREFERRED_LENGTH = -1;
        private const int SV_TYPE_SQLSERVER = 0x00000004;

        /// <summary>
        /// Sequential layout mirrors the native SERVER_INFO_100: a DWORD platform id followed by a
        /// pointer to a UTF-16 name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVER_INFO_100
        {
            public int sv100_platform_id;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string sv100_name;
        }

        [DllImport("kernel32.dll")]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// TranslateName returns a one-byte BOOLEAN, not a four-byte BOOL, so the result is
        /// marshalled as U1.
        /// </summary>
        [DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool TranslateName(string lpAccountName, EXTENDED_NAME_FORMAT AccountNameFormat, EXTENDED_NAME_FORMAT DesiredNameFormat, StringBuilder lpTranslatedName, ref int nSize);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, IntPtr lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetServerEnum(string servername, int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, int servertype, string domain, IntPtr resume_handle);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// Lists the machines on the network that run SQL Server. A failed enumeration throws.
        /// </summary>
        public static string[] GetServers()
        {
            IntPtr buffer;
            int entriesRead;
            int totalEntries;
            // A null server name queries the local computer and a null domain its primary domain,
            // and the SV_TYPE_SQLSERVER filter keeps only machines that announce SQL Server.
            int status = NetServerEnum(null, 100, out buffer, MAX_PREFERRED_LENGTH, out entriesRead, out totalEntries, SV_TYPE_SQLSERVER, null, IntPtr.Zero);
            if (status != NERR_Success)
                throw new Win32Exception(status);

            try
            {
                var servers = new string[entriesRead];
                int size = Marshal.SizeOf(typeof(SERVER_INFO_100));
                for (int i = 0; i < entriesRead; i++)
                {
                    // Records lie back to back, so record i starts i * size bytes after buffer;
                    // for example, with an 8-byte record, i = 2 starts at buffer + 16. The cast to
                    // long keeps the full address on 64-bit processes.
                    var info = (SERVER_INFO_100)Marshal.PtrToStructure((IntPtr)((long)buffer + i * size), typeof(SERVER_INFO_100));
                    servers[i] = info.sv100_name;
                }
                return servers;
            }
            finally
            {
                // PtrToStructure has already marshalled the names into managed strings, so freeing
                // the netapi32 buffer here leaves the returned array usable.
                NetApiBufferFree(buffer);
            }
        }
    }
}
