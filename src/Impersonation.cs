/*
 * Logs on a Windows account with LogonUser and makes the current thread run as that user until
 * Dispose undoes it, so it fits a using block. A failed logon throws a Win32Exception built from
 * the last Win32 error, and no impersonation starts.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SharePointBySql
{
    /// <summary>
    /// Runs the calling thread as the given Windows user until Dispose (advapi32 LogonUser, so
    /// Windows only).
    /// </summary>
    class Impersonation : IDisposable
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string username, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        private WindowsImpersonationContext context;

        public Impersonation(string username, string domain, string password)
        {
            IntPtr token;
            // Interactive logon through the default provider; both constants are passed as the raw
            // values declared above.
            if (!LogonUser(username, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                context = new WindowsIdentity(token).Impersonate();
            }
            finally
            {
                // The token handle is closed on both paths, so it is not left open when
                // Impersonate throws.
                CloseHandle(token);
            }
        }

        // callers may dispose twice; only the first undoes the impersonation
        public void Dispose()
        {
            if (context != null)
            {
                context.Undo();
                context = null;
            }
        }
    }
}
