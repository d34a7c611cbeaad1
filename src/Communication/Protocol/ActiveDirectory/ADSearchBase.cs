namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Error codes and provider names shared by the directory searches.
    /// </summary>
    public abstract class ADSearchBase
    {
        /// <summary>
        /// Keeps the Win32 error code of an HRESULT.
        /// </summary>
        protected const int ERROR_BITMASK = 0xFFFF;

        /// <summary>
        /// Logon failure: unknown user name or bad password.
        /// </summary>
        protected const int ERROR_LOGON_FAILURE = 1326;

        /// <summary>
        /// An operations error occurred.
        /// </summary>
        protected const int ERROR_DS_OPERATIONS_ERROR = 8224;

        /// <summary>
        /// The server is not operational.
        /// </summary>
        protected const int ERROR_DS_SERVER_DOWN = 8250;

        /// <summary>
        /// The logon attempt failed (extended error).
        /// </summary>
        protected const int SEC_E_LOGON_DENIED = unchecked((int)0x8009030C);

        /// <summary>
        /// Root of the local account provider.
        /// </summary>
        protected const string NT_PROVIDER = "WinNT:";

        /// <summary>
        /// Root of the global catalog provider.
        /// </summary>
        protected const string GC_PROVIDER = "GC:";
    }
}
