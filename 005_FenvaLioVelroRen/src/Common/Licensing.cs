// Licence types of the core library: the licence object, the licence file reader, the licence
// exceptions and the SmartFormatDate helper.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace FenvaLio.VelroRen
{
	/// <summary>
	/// A licence as loaded from a licence file (or the demo fallback). A new instance has mode Error,
	/// which VelroRenLicenseImplementation.LoadLicense rejects.
	/// </summary>
	[Serializable]
	public class VelroRenLicense
	{
		private DateTime m_dtTimeout = DateTime.MinValue;
		private bool m_bUsingTimeout = false;
		private DateTime m_dtLicenseExpiration = DateTime.MinValue;
		private DateTime m_dtGraceExpiration = DateTime.MinValue;
		private bool m_bFileUsesGracePeriod = false;
		private ArrayList m_alMD5MacAddresses = new ArrayList();

		public VelroRenLicense()
		{
			Mode = VelroRenLicenseMode.Error;
			DemoExpirationDate = DateTime.MinValue;
		}

		public VelroRenLicense(VelroRenLicense lic)
		{
			Mode = lic.Mode;
			LicenseException = lic.LicenseException;
			LicenseVersion = lic.LicenseVersion;
			SiteLimit = lic.SiteLimit;
			OperatorLimit = lic.OperatorLimit;
			AllowUnlimitedSites = lic.AllowUnlimitedSites;
			AllowUnlimitedOperators = lic.AllowUnlimitedOperators;
			UseVelroRenBranding = lic.UseVelroRenBranding;
			LicenseFileExpires = lic.LicenseFileExpires;
			TimedOut = lic.TimedOut;
			DemoExpirationDate = lic.DemoExpirationDate;
			InitialDemoPeriod = lic.InitialDemoPeriod;
			InitialGracePeriod = lic.InitialGracePeriod;
			m_dtTimeout = lic.m_dtTimeout;
			m_bUsingTimeout = lic.m_bUsingTimeout;
			m_dtLicenseExpiration = lic.m_dtLicenseExpiration;
			m_dtGraceExpiration = lic.m_dtGraceExpiration;
			m_bFileUsesGracePeriod = lic.m_bFileUsesGracePeriod;
			m_alMD5MacAddresses = new ArrayList(lic.m_alMD5MacAddresses);
		}

		public VelroRenLicenseMode Mode { get; set; }
		public Exception LicenseException { get; set; }
		public int LicenseVersion { get; set; }
		public int SiteLimit { get; set; }
		public int OperatorLimit { get; set; }
		public bool AllowUnlimitedSites { get; set; }
		public bool AllowUnlimitedOperators { get; set; }
		public bool UseVelroRenBranding { get; set; }
		public bool LicenseFileExpires { get; set; }
		public bool TimedOut { get; set; }
		public DateTime DemoExpirationDate { get; set; }
		public TimeSpan InitialDemoPeriod { get; set; }
		public TimeSpan InitialGracePeriod { get; set; }

		/// <summary>True while a grace period (hardware not validated) is running.</summary>
		public bool FileUsesGracePeriod
		{
			get { return m_bFileUsesGracePeriod; }
		}

		/// <summary>Date the licence stops working; setting it makes UsingTimeout true.</summary>
		public DateTime Timeout
		{
			get { return m_dtTimeout; }
			set { m_dtTimeout = value; m_bUsingTimeout = true; }
		}

		/// <summary>False when the licence never runs out.</summary>
		public bool UsingTimeout
		{
			get { return m_bUsingTimeout; }
		}

		/// <summary>MD5 hashes (byte[16]) of the MAC addresses the licence is bound to.</summary>
		public ArrayList MD5MacAddresses
		{
			get { return m_alMD5MacAddresses; }
		}

		public DateTime GetLicenseExpiration()
		{
			return m_dtLicenseExpiration;
		}

		internal void SetLicenseExpiration(DateTime dt)
		{
			m_dtLicenseExpiration = dt;
		}

		public DateTime GetGracePeriodExpiration()
		{
			return m_dtGraceExpiration;
		}

		/// <summary>
		/// Starts (bUse) or clears the grace period. With bUpdateTimeout the Timeout follows: the
		/// earlier of grace and licence expiry while in grace, else the licence expiry (or none).
		/// </summary>
		public void SetGraceExpiration(bool bUse, DateTime dtExpiration, bool bUpdateTimeout)
		{
			m_bFileUsesGracePeriod = bUse;
			m_dtGraceExpiration = dtExpiration;
			if (!bUpdateTimeout)
				return;

			if (bUse)
				Timeout = (LicenseFileExpires && m_dtLicenseExpiration < dtExpiration) ? m_dtLicenseExpiration : dtExpiration;
			else if (LicenseFileExpires)
				Timeout = m_dtLicenseExpiration;
			else
			{
				m_dtTimeout = DateTime.MinValue;
				m_bUsingTimeout = false;
			}
		}

		/// <summary>Mode in words plus the hardware validation state of a file licence.</summary>
		public string GetValidatedModeString()
		{
			string s;
			switch (Mode)
			{
				case VelroRenLicenseMode.Error: return "Error";
				case VelroRenLicenseMode.Demo: s = "Demo"; break;
				case VelroRenLicenseMode.HWUnlimited:
				case VelroRenLicenseMode.LinuxUnlimited:
				case VelroRenLicenseMode.WebUnlimited: s = "Licensed, unlimited"; break;
				case VelroRenLicenseMode.HWSite:
				case VelroRenLicenseMode.LinuxSite:
				case VelroRenLicenseMode.WebSite: s = "Licensed, site limit"; break;
				case VelroRenLicenseMode.HWOperator:
				case VelroRenLicenseMode.LinuxOperator:
				case VelroRenLicenseMode.WebOperator: s = "Licensed, operator limit"; break;
				default: s = Mode.ToString(); break;
			}

			if (VelroRenLicenseMode.Demo != Mode)
				s += m_bFileUsesGracePeriod ? " (hardware not validated, grace period)" : " (validated)";
			if (TimedOut)
				s += " - expired";
			return s;
		}

		/// <summary>
		/// MAC addresses of this machine as hex strings. bPhysicalOnly skips loopback, tunnel and
		/// empty addresses; bDashes writes "00-11-22-33-44-55" instead of "001122334455".
		/// </summary>
		public static StringCollection GetLocalMacAddresses(bool bPhysicalOnly, bool bDashes)
		{
			StringCollection sc = new StringCollection();
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (bPhysicalOnly && (NetworkInterfaceType.Loopback == ni.NetworkInterfaceType || NetworkInterfaceType.Tunnel == ni.NetworkInterfaceType))
					continue;

				byte[] ba = ni.GetPhysicalAddress().GetAddressBytes();
				if (bPhysicalOnly && (0 == ba.Length || Array.TrueForAll(ba, b => 0 == b)))
					continue;

				string s = BitConverter.ToString(ba);
				if (!bDashes)
					s = s.Replace("-", "");
				if (!sc.Contains(s))
					sc.Add(s);
			}
			return sc;
		}

		/// <summary>MD5 of the address's hex digits (upper case, separators removed) as ASCII.</summary>
		public static byte[] CreateMD5HashFromMacAddress(string sMac)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in sMac.ToUpperInvariant())
				if (Uri.IsHexDigit(c))
					sb.Append(c);

			using (MD5 md5 = MD5.Create())
				return md5.ComputeHash(Encoding.ASCII.GetBytes(sb.ToString()));
		}

		public static bool CompareByteArrays(byte[] ba1, byte[] ba2)
		{
			if (null == ba1 || null == ba2)
				return ba1 == ba2;
			if (ba1.Length != ba2.Length)
				return false;
			for (int ii = 0; ii < ba1.Length; ii++)
				if (ba1[ii] != ba2[ii])
					return false;
			return true;
		}
	}

	/// <summary>
	/// Reads licence files. File = payload + 16-byte MD5(payload). Payload = objects, each
	/// [1 byte n][Int32 little-endian len][n padding bytes][len data bytes]. Flags are one byte,
	/// odd = true, even = false; dates are Int64 little-endian UTC ticks. Objects (1-based):
	///  1 LicenseVersion (Int32)          2 Mode (Int32, VelroRenLicenseMode)
	///  3 SiteLimit (Int32)               4 OperatorLimit (Int32)
	///  5 AllowUnlimitedSites (flag)      6 AllowUnlimitedOperators (flag)
	///  7 UseVelroRenBranding (flag)      8 LicenseFileExpires (flag)
	///  9 licence expiration (ticks)     10 grace period length (ticks; 0 = default)
	/// 11 MD5 hashes of the licensed MAC addresses, 16 bytes each
	/// 12-17 reserved, ignored (any length)
	/// 18 grace field [flag: grace period running][expiration ticks] (9 bytes; rewritten by
	///    VelroRenLicenseImplementation)
	/// Objects after 18 are ignored.
	/// </summary>
	public class VelroRenLicenseReader
	{
		private static readonly TimeSpan s_tsDemoPeriod = TimeSpan.FromDays(30);
		private static readonly TimeSpan s_tsGracePeriod = TimeSpan.FromDays(14);
		private const int c_nObjects = 18;

		private byte[] m_baData = null;

		public VelroRenLicenseReader()
		{
		}

		/// <summary>The bytes last read or parsed (null when the file could not be read).</summary>
		public byte[] BinaryData
		{
			get { return m_baData; }
		}

		/// <summary>
		/// Never throws: a missing, unreadable or invalid file gives a licence (mode Error) whose
		/// LicenseException is set and which carries the demo period and demo limits.
		/// </summary>
		public VelroRenLicense ReadLicenseFile(string sFileName)
		{
			m_baData = null;
			try
			{
				byte[] ba;
				try
				{
					ba = File.ReadAllBytes(sFileName);
				}
				catch (Exception e)
				{
					throw new ErrorLoadingLicenseFileException("Unable to read the license file: " + e.Message);
				}
				return CreateLicenseFromData(ba);
			}
			catch (Exception e)
			{
				VelroRenLicense lic = new VelroRenLicense();
				lic.LicenseException = e;
				lic.InitialDemoPeriod = s_tsDemoPeriod;
				lic.InitialGracePeriod = s_tsGracePeriod;
				lic.SiteLimit = 1;
				lic.OperatorLimit = 2;
				lic.UseVelroRenBranding = true;
				return lic;
			}
		}

		/// <summary>
		/// Parses licence data. Throws LicenseFileMD5ValidationException when the MD5 does not
		/// match, ModeErrorException for a mode a licence file may not hold, else
		/// ErrorParsingLicenseFileException for any malformed data.
		/// </summary>
		public VelroRenLicense CreateLicenseFromData(byte[] baLic)
		{
			m_baData = baLic;
			if (null == baLic || baLic.Length <= 16)
				throw new ErrorParsingLicenseFileException("The license data is too short.");

			byte[] baData = new byte[baLic.Length - 16];
			byte[] baMD5 = new byte[16];
			Array.Copy(baLic, 0, baData, 0, baData.Length);
			Array.Copy(baLic, baData.Length, baMD5, 0, 16);
			using (MD5 md5 = MD5.Create())
				if (!VelroRenLicense.CompareByteArrays(baMD5, md5.ComputeHash(baData)))
					throw new LicenseFileMD5ValidationException("The license file's MD5 calculated result does not equal it's stored result.");

			try
			{
				ArrayList alObjects = new ArrayList();
				int nPosition = 0;
				while (nPosition < baData.Length)
				{
					int nPad = baData[nPosition++];
					int nLength = GetInt32FromData(baData, nPosition);
					nPosition += 4 + nPad;
					if (nLength < 0 || nPosition > baData.Length || nLength > baData.Length - nPosition)
						throw new ErrorParsingLicenseFileException("A license data object runs past the end of the data.");
					byte[] baObject = new byte[nLength];
					Array.Copy(baData, nPosition, baObject, 0, nLength);
					alObjects.Add(baObject);
					nPosition += nLength;
				}
				if (alObjects.Count < c_nObjects)
					throw new ErrorParsingLicenseFileException("The license data has too few objects.");

				byte[][] o = (byte[][])alObjects.ToArray(typeof(byte[]));
				VelroRenLicense lic = new VelroRenLicense();
				lic.LicenseVersion = Int32Of(o[0]);
				lic.Mode = (VelroRenLicenseMode)Int32Of(o[1]);
				if (!VelroRenLicenseImplementation.ModeIsValidForLicenseFile(lic.Mode))
					throw new ModeErrorException("The license file holds an invalid mode (" + (int)lic.Mode + ").");
				lic.SiteLimit = Int32Of(o[2]);
				lic.OperatorLimit = Int32Of(o[3]);
				lic.AllowUnlimitedSites = FlagOf(o[4]);
				lic.AllowUnlimitedOperators = FlagOf(o[5]);
				lic.UseVelroRenBranding = FlagOf(o[6]);
				lic.LicenseFileExpires = FlagOf(o[7]);
				lic.SetLicenseExpiration(DateOf(o[8], 0));
				long nGraceTicks = Int64Of(o[9], 0);
				lic.InitialGracePeriod = (nGraceTicks > 0) ? new TimeSpan(nGraceTicks) : s_tsGracePeriod;
				if (0 != o[10].Length % 16)
					throw new ErrorParsingLicenseFileException("The license's hardware list is malformed.");
				for (int ii = 0; ii < o[10].Length; ii += 16)
				{
					byte[] baHash = new byte[16];
					Array.Copy(o[10], ii, baHash, 0, 16);
					lic.MD5MacAddresses.Add(baHash);
				}
				if (9 != o[17].Length)
					throw new ErrorParsingLicenseFileException("The license's grace period data is malformed.");
				lic.SetGraceExpiration(0 != o[17][0] % 2, DateOf(o[17], 1), true);
				return lic;
			}
			catch (ErrorParsingLicenseFileException)
			{
				throw;
			}
			catch (ModeErrorException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new ErrorParsingLicenseFileException("Error parsing the license data: " + e.Message);
			}
		}

		/// <summary>Little-endian Int32 at nPosition.</summary>
		public static int GetInt32FromData(byte[] baData, int nPosition)
		{
			return baData[nPosition] | (baData[nPosition + 1] << 8) | (baData[nPosition + 2] << 16) | (baData[nPosition + 3] << 24);
		}

		private static int Int32Of(byte[] o)
		{
			if (4 != o.Length)
				throw new ErrorParsingLicenseFileException("A license number has the wrong size.");
			return GetInt32FromData(o, 0);
		}

		private static long Int64Of(byte[] o, int nPosition)
		{
			if (o.Length != nPosition + 8)
				throw new ErrorParsingLicenseFileException("A license date has the wrong size.");
			return (uint)GetInt32FromData(o, nPosition) | ((long)GetInt32FromData(o, nPosition + 4) << 32);
		}

		private static DateTime DateOf(byte[] o, int nPosition)
		{
			return new DateTime(Int64Of(o, nPosition), DateTimeKind.Utc);
		}

		private static bool FlagOf(byte[] o)
		{
			if (1 != o.Length)
				throw new ErrorParsingLicenseFileException("A license flag has the wrong size.");
			return 0 != o[0] % 2;
		}
	}

	/// <summary>Date helpers.</summary>
	public static class SmartFormatDate
	{
		/// <summary>Midnight at the start of the date's day (same Kind).</summary>
		public static DateTime RoundToDay(DateTime dt)
		{
			return dt.Date;
		}
	}

	// Licence exceptions. All cross remoting, so all are [Serializable].

	[Serializable]
	public class DemoExpiredException : Exception
	{
		private int m_nDays;
		public DemoExpiredException(string sMessage, int nDays) : base(sMessage) { m_nDays = nDays; }
		protected DemoExpiredException(SerializationInfo info, StreamingContext context) : base(info, context) { m_nDays = info.GetInt32("Days"); }
		/// <summary>Days relative to the expiry (0 or negative once expired).</summary>
		public int Days { get { return m_nDays; } }
		public override void GetObjectData(SerializationInfo info, StreamingContext context) { base.GetObjectData(info, context); info.AddValue("Days", m_nDays); }
	}

	[Serializable]
	public class LicenseExpiredException : Exception
	{
		private int m_nDays;
		public LicenseExpiredException(string sMessage, int nDays) : base(sMessage) { m_nDays = nDays; }
		protected LicenseExpiredException(SerializationInfo info, StreamingContext context) : base(info, context) { m_nDays = info.GetInt32("Days"); }
		/// <summary>Days relative to the expiry (0 or negative once expired).</summary>
		public int Days { get { return m_nDays; } }
		public override void GetObjectData(SerializationInfo info, StreamingContext context) { base.GetObjectData(info, context); info.AddValue("Days", m_nDays); }
	}

	[Serializable]
	public class GracePeriodExpiredException : Exception
	{
		private int m_nDays;
		public GracePeriodExpiredException(string sMessage, int nDays) : base(sMessage) { m_nDays = nDays; }
		protected GracePeriodExpiredException(SerializationInfo info, StreamingContext context) : base(info, context) { m_nDays = info.GetInt32("Days"); }
		/// <summary>Days relative to the expiry (0 or negative once expired).</summary>
		public int Days { get { return m_nDays; } }
		public override void GetObjectData(SerializationInfo info, StreamingContext context) { base.GetObjectData(info, context); info.AddValue("Days", m_nDays); }
	}

	[Serializable]
	public class UnableToGetInstallDateException : Exception
	{
		public UnableToGetInstallDateException(string sMessage) : base(sMessage) { }
		protected UnableToGetInstallDateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class UnableToSetInstallDateException : Exception
	{
		public UnableToSetInstallDateException(string sMessage) : base(sMessage) { }
		protected UnableToSetInstallDateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class ModeErrorException : Exception
	{
		public ModeErrorException(string sMessage) : base(sMessage) { }
		protected ModeErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class InvalidLicenseVersionException : Exception
	{
		public InvalidLicenseVersionException(string sMessage) : base(sMessage) { }
		protected InvalidLicenseVersionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class LicenseFileMD5ValidationException : Exception
	{
		public LicenseFileMD5ValidationException(string sMessage) : base(sMessage) { }
		protected LicenseFileMD5ValidationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class ErrorParsingLicenseFileException : Exception
	{
		public ErrorParsingLicenseFileException(string sMessage) : base(sMessage) { }
		protected ErrorParsingLicenseFileException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class FailedHardwareValidationException : Exception
	{
		public FailedHardwareValidationException(string sMessage) : base(sMessage) { }
		protected FailedHardwareValidationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class LicenseRequiresServerRestartException : Exception
	{
		public LicenseRequiresServerRestartException(string sMessage) : base(sMessage) { }
		protected LicenseRequiresServerRestartException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class ErrorLoadingLicenseFileException : Exception
	{
		public ErrorLoadingLicenseFileException(string sMessage) : base(sMessage) { }
		protected ErrorLoadingLicenseFileException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class ErrorReLoadingLicenseFileException : Exception
	{
		public ErrorReLoadingLicenseFileException(string sMessage) : base(sMessage) { }
		protected ErrorReLoadingLicenseFileException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class SiteLimitException : Exception
	{
		public SiteLimitException(string sMessage) : base(sMessage) { }
		protected SiteLimitException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class OperatorLimitException : Exception
	{
		public OperatorLimitException(string sMessage) : base(sMessage) { }
		protected OperatorLimitException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
