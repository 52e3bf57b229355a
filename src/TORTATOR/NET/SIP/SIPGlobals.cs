using TORTATOR.NET.SIP.Utils;

namespace TORTATOR.NET.SIP
{
    /// <summary>
    /// Provides SIP specific constants and helper functions.
    /// </summary>
	internal class SIPGlobals
	{
		// Constants
		public const string SIPUserAgent = "WOSISIP 1.0";
		public const string SIPVersion = "2.0";
		public const string SIPAllow = "INVITE,ACK,CANCEL,REFER,BYE,NOTIFY,OPTIONS,INFO";
		public const string SIPSupports = "replaces";
		/// <summary>
		/// Const true/false values here are compiled into callers, so changing one requires
		/// rebuilding every code path that reads it.
		/// </summary>
		public const bool UseRport = false;

		private SIPGlobals()
		{
		}

        /// <summary>
        /// Address of Record.
        /// </summary>
        public static string AddressOfRecord = DNSUtils.GetLocalIPAddress();

	}

}
