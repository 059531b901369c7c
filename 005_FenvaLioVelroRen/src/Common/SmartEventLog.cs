// Event log writer used everywhere (often from catch blocks): writes to the Windows event log
// when there is one and never throws; otherwise the entry goes to Trace.
using System;
using System.Diagnostics;

namespace FenvaLio.VelroRen
{
	public static class SmartEventLog
	{
		/// <summary>Event ids of the service's own events (cast to int for WriteEntry).</summary>
		public enum SmartEvents
		{
			LoginFailure = 1400,
			LicenseInstallationError = 1401,
			LicenseVersionError = 1402,
			LicenseRegistrationError = 1403
		}

		public static void WriteEntry(string sSource, string sMessage, EventLogEntryType type, int nEventId)
		{
			try
			{
				if (!EventLog.SourceExists(sSource))
					EventLog.CreateEventSource(sSource, "Application");
				EventLog.WriteEntry(sSource, sMessage, type, nEventId);
			}
			catch (Exception e)
			{
				try
				{
					Trace.WriteLine(string.Format("{0} {1} {2}: {3} (event log unavailable: {4})", sSource, type, nEventId, sMessage, e.Message));
				}
				catch
				{
				}
			}
		}
	}
}
