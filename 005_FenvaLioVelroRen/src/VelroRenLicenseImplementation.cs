/*
 * Loads a license file and validates it, or falls back to a demo check when the reader reported an
 * exception, then logs the resulting mode to the event log. LoadLicense drives the flow. The
 * version, hardware and expiry checks either update the shared m_License (TimedOut, Timeout, grace
 * fields) or throw. A throw inside that sequence replaces m_License with a fresh license carrying
 * the exception. When no local MAC hash matches, a grace-period expiry is written back into the
 * file by locating its 18th record, overwriting 9 bytes and recomputing the trailing 16-byte MD5,
 * with booleans encoded as the parity of random bytes from m_Random.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Specialized;
using System.Net.NetworkInformation;
using System.Security.Permissions;
using System.Web;
using Microsoft.Win32;

namespace FenvaLio.VelroRen
{
	public class VelroRenLicenseImplementation
	{
		private VelroRenLicense m_License = null;

		/// <summary>
		/// Inclusive lower bound for LicenseVersion; -1 until the constructor sets both bounds.
		/// </summary>
		private int m_nMinAcceptableLicenseVersion = -1;

		private int m_nMaxAcceptableLicenseVersion = -1;

		/// <summary>
		/// Raw file bytes captured from the reader during LoadLicense; null before the first load.
		/// </summary>
		private byte[] m_baData = null;

		/// <summary>
		/// Seeded from the truncated tick count; used only to produce filler bytes whose parity
		/// carries a boolean.
		/// </summary>
		private Random m_Random = new Random ((int)(DateTime.Now.Ticks));

		public VelroRenLicenseImplementation(int nMinAcceptableLicenseVersion, int nMaxAcceptableLicenseVersion)
		{
			m_nMinAcceptableLicenseVersion = nMinAcceptableLicenseVersion;

			m_nMaxAcceptableLicenseVersion = nMaxAcceptableLicenseVersion;
		}

		public byte[] BinaryData
		{
			get { return m_baData; }
		}

		public VelroRenLicense License
		{
			get { return m_License; }
		}

		public void LoadLicense(string sLicenseFileName)
		{
			DateTime dtDayStarting = DateTime.UtcNow;

			// Load the file
			VelroRenLicenseReader reader = new VelroRenLicenseReader();

			m_License = reader.ReadLicenseFile(sLicenseFileName);

			m_baData = reader.BinaryData;

			try
			{
				// A license the reader returned with an exception is treated as a demo install
				// rather than validated as a paid one.
				if (null == this.m_License.LicenseException)
				{
					// Validate license version
					ValidateLicenseVersion(m_License.LicenseVersion, m_nMinAcceptableLicenseVersion, m_nMaxAcceptableLicenseVersion);

					// Validate the license hardware
					ValidateHardware(ref m_License, sLicenseFileName);

					// Validate the license if it's expiring
					ValidateExpiringLicense(ref m_License);
				}
				else
				{
					// Get install date, checks the trial license expiration
					// using the InstallDate class
					ValidateForDemoMode(ref m_License);
				}
			}
			catch(Exception e)
			{
				// Validation failures are recorded, not rethrown, so callers inspect
				// LicenseException on the fresh license; its mode then drives the switch below.
				m_License = new VelroRenLicense();
				m_License.LicenseException = e;
			}

			string sMessage;
			// Modes are grouped into demo, unlimited, site-limited and operator-limited, each with
			// HW, Linux and Web variants; any other value ends in ModeErrorException.
			switch (m_License.Mode)
			{
				case VelroRenLicenseMode.Demo:
					sMessage = "VelroRen is starting in demo mode";
					break;
                case VelroRenLicenseMode.HWUnlimited:
                case VelroRenLicenseMode.LinuxUnlimited:
                case VelroRenLicenseMode.WebUnlimited:
					sMessage = "VelroRen is starting in unlimited mode";
					break;
                case VelroRenLicenseMode.HWSite:
                case VelroRenLicenseMode.LinuxSite:
                case VelroRenLicenseMode.WebSite:
				{
					int nSiteLimit = m_License.SiteLimit;
					sMessage = "VelroRen is starting with a site limit of " + nSiteLimit + " site" + ((1 == nSiteLimit) ? "" : "s");
				}
					break;
                case VelroRenLicenseMode.HWOperator:
                case VelroRenLicenseMode.LinuxOperator:
                case VelroRenLicenseMode.WebOperator:
				{
					int nOperatorLimit = m_License.OperatorLimit;
					sMessage = "VelroRen is starting with an operator limit of " + nOperatorLimit + " operator" + ((1 == nOperatorLimit) ? "" : "s");
				}
					break;
				default:
				{
					// Unlike validation failures, an unrecognised mode is both stored on a fresh
					// license and thrown to the caller.
					m_License = new VelroRenLicense();
					ModeErrorException e = new ModeErrorException("VelroRen finished validating the license but the mode ("
						+ (int)m_License.Mode + ") was invalid.");
					m_License.LicenseException = e;
					throw e;
				}
			}

			// No startup message is logged when the current license has TimedOut set.
			if (!m_License.TimedOut)
				SmartEventLog.WriteEntry("VelroRen", sMessage, EventLogEntryType.Information, (int)VelroRenEventId.LicenseStartupInfo);
		}

		/// <summary>
		/// Only the three hardware-bound modes qualify; Linux and Web variants return false.
		/// </summary>
		public static bool ModeIsValidForLicenseFile(VelroRenLicenseMode mode)
		{
			return (VelroRenLicenseMode.HWUnlimited == mode || VelroRenLicenseMode.HWSite == mode || VelroRenLicenseMode.HWOperator == mode);
		}

		/// <summary>
		/// True when any local MAC hash equals any hash in the license; exceptions, such as a
		/// license with no hash list, are traced and yield false.
		/// </summary>
		public static bool ValidateLocalMacsAgainstLicense(VelroRenLicense lic)
		{
			bool bFound = false;
			try
			{
				ArrayList arLocal = new ArrayList();

				arLocal = GetMD5MacAddresses();

				bFound = FindByteArrayMatch(arLocal, lic.MD5MacAddresses);
			}
			catch(Exception e)
			{
				Trace.WriteLine(e.ToString());
			}

			return bFound;
		}

		/// <summary>
		/// Returns true for every pair of licenses without examining them.
		/// </summary>
		public static bool RequiresServerRestart(VelroRenLicense licCurrent, VelroRenLicense licNew)
		{
            // We are ignoring anything about restarting the server for now

            return true;
		}

		/// <summary>
		/// Returns at once for non-expiring files; otherwise it throws LicenseExpiredException when
		/// no whole days remain, or logs a warning with the count.
		/// </summary>
		private void ValidateExpiringLicense(ref VelroRenLicense lic)
		{
			// Don't do anything if this license does not expire
			if (!lic.LicenseFileExpires)
				return;

			DateTime dtNow = DateTime.UtcNow;
			DateTime dtLicExp = lic.GetLicenseExpiration();

            dtNow = SmartFormatDate.RoundToDay(dtNow);
			dtLicExp = SmartFormatDate.RoundToDay(dtLicExp);

            TimeSpan tsLicense = dtLicExp - dtNow;
			int nDaysExpire = tsLicense.Days;

			string sMessage;
			// Zero counts as expired: if both rounded dates are equal, nDaysExpire is 0 and this
			// branch throws; negative values are days past, logged as positive via the -1 factor.
			if (0 >= nDaysExpire)
			{
				// Its expired log the error
				lic.Timeout = lic.GetLicenseExpiration();
				lic.TimedOut = true;

                sMessage = "The license period has expired. Contact VelroRen to purchase a full license.";

                Trace.WriteLine(sMessage + " Days expired: " + (-1 * nDaysExpire).ToString());

				SmartEventLog.WriteEntry("VelroRen", sMessage, EventLogEntryType.Error, (int)VelroRenEventId.LicenseExpired);

				throw new LicenseExpiredException(sMessage, nDaysExpire);
			}
			else
			{
                sMessage = "VelroRen is running with a license that expires in " + nDaysExpire + ((1 == nDaysExpire) ? " day." : " days.")
					+ " Contact VelroRen to purchase a full license.";

				SmartEventLog.WriteEntry("VelroRen", sMessage, EventLogEntryType.Warning, (int)VelroRenEventId.LicenseExpiredWarning);
			}
		}

		/// <summary>
		/// Reached when no MAC matches. The first failure computes expiry as now plus
		/// InitialGracePeriod and persists it to the file; later loads read the stored expiry, so
		/// restarting does not extend the period.
		/// </summary>
		private void HardwareNotValidated(ref VelroRenLicense lic, String sLicenseFileName)
		{
			DateTime dtNow = DateTime.UtcNow;

			DateTime dtUseGrace;

			if (lic.FileUsesGracePeriod)
			{
				dtUseGrace = lic.GetGracePeriodExpiration();
			}
			else
			{
				dtUseGrace = dtNow.AddTicks(lic.InitialGracePeriod.Ticks);
				SetGracePeriodExpirationDateInFile(sLicenseFileName, dtUseGrace);
			}

			lic.SetGraceExpiration(true, dtUseGrace, true);

			dtUseGrace = SmartFormatDate.RoundToDay(dtUseGrace);
			DateTime dtDateTime = SmartFormatDate.RoundToDay(dtNow);
			// The day count comes from the two rounded dates; zero or less marks the license timed
			// out and throws GracePeriodExpiredException, otherwise a warning states the remaining
			// days.
			TimeSpan tsGrace = new TimeSpan(dtUseGrace.Ticks - dtDateTime.Ticks);
			int nDaysExpire = tsGrace.Days;

			string sMessage;
			if (0 >= nDaysExpire)
			{
				// Its expired log the error
				lic.TimedOut = true;

				sMessage = "Hardware was not successfully validated and the grace period has expired. Contact VelroRen to correct this licensing problem.";

				SmartEventLog.WriteEntry("VelroRen", sMessage, EventLogEntryType.Error, (int)VelroRenEventId.GracePeriodExpired);

				Trace.WriteLine(sMessage + " Days expired: " + (-1 * nDaysExpire).ToString());

				throw new GracePeriodExpiredException(sMessage, nDaysExpire);
			}
			else
			{
				sMessage = "Hardware was not successfully validated so VelroRen will run for a grace period of "
					+ nDaysExpire + " day" + ((1 == nDaysExpire) ? "." : "s.") +
					 " Contact VelroRen as soon as possible to correct the licensing before the grace period runs out.";

				SmartEventLog.WriteEntry("VelroRen", sMessage, EventLogEntryType.Warning, (int)VelroRenEventId.DidNotValidateHardware);
			}
		}

		/// <summary>
		/// On a match, a grace period recorded earlier is cleared both in the file and on the
		/// license; on no match control passes to HardwareNotValidated, which may throw.
		/// </summary>
		private void ValidateHardware(ref VelroRenLicense lic, string sLicenseFileName)
		{
			if (ValidateLocalMacsAgainstLicense(lic))
			{
				string sMessageValidated;
				int nEntry;
				if (lic.FileUsesGracePeriod)
				{
					// Clear out the grace period since we were successful
					ClearGracePeriodExpirationDateInFile(sLicenseFileName);
					lic.SetGraceExpiration(false, DateTime.UtcNow , true);
					sMessageValidated = "Hardware validated. Grace period cleared out.";
					nEntry = (int)VelroRenEventId.HardwareValidatedCleared;
				}
				else
				{
					sMessageValidated = "Hardware validated.";
					nEntry = (int)VelroRenEventId.HardwareValidated;
				}

				SmartEventLog.WriteEntry("VelroRen", sMessageValidated, EventLogEntryType.Information, nEntry);
			}
			else
			{
				HardwareNotValidated(ref lic, sLicenseFileName);
			}
		}

		/// <summary>
		/// Both bounds are inclusive: with min 2 and max 4, versions 2 to 4 pass, 5 throws with the
		/// newer message and 1 with the older one.
		/// </summary>
		private void ValidateLicenseVersion(int nLicenseVersion, int nMinVersion, int nMaxVersion)
		{
			if (nLicenseVersion < nMinVersion || nLicenseVersion > nMaxVersion)
			{
				string sMessageValidated;
                if(nLicenseVersion > nMaxVersion)
                    sMessageValidated = "The license version is newer than VelroRen will operate with. Contact VelroRen for a correct license.";
                else
                    sMessageValidated = "The license version is older than VelroRen will operate with. Contact VelroRen for a correct license.";

				Trace.WriteLine(sMessageValidated);
				SmartEventLog.WriteEntry("VelroRen", sMessageValidated, EventLogEntryType.Error, (int)VelroRenEventId.LicenseVersionNotSupported);
				throw new InvalidLicenseVersionException(sMessageValidated);
			}
		}

		/// <summary>
		/// Demo expiry is the install date plus InitialDemoPeriod, for example an install on day X
		/// with a 30-day period expires on day X+30, which also becomes Timeout.
		/// </summary>
		private void ValidateForDemoMode(ref VelroRenLicense lic)
		{
			try
			{
				InstallDate installDate = new InstallDate(lic.InitialDemoPeriod);

				if (!installDate.ValidateInstallationDate())
				{
					lic.TimedOut = true;
					Trace.WriteLine("ERROR: The installation was not correctly verified for demo. We should never get here.");
					string message = "Unable to get install date for VelroRen";
					SmartEventLog.WriteEntry("VelroRen", message, EventLogEntryType.Error, (int)VelroRenEventId.LicenseUnknownDateError);

					throw new UnableToGetInstallDateException(message);
				}
				else
				{
					DateTime dtDemoExpiration = new DateTime(installDate.DateInstalled.Ticks + lic.InitialDemoPeriod.Ticks);
					lic.Mode = VelroRenLicenseMode.Demo;
					lic.DemoExpirationDate = dtDemoExpiration;
					lic.Timeout = dtDemoExpiration;

					string sMessage = installDate.DaysLeftOnDemo + " day" + ((1 == installDate.DaysLeftOnDemo) ? "" : "s") + " left on VelroRen demo";
					SmartEventLog.WriteEntry("VelroRen", sMessage, EventLogEntryType.Information, (int)VelroRenEventId.DemoModeDaysLeft);
				}
			}
			catch(Exception exx)
			{
				lic = new VelroRenLicense();
				lic.LicenseException = exx;
				// Rethrowing with throw keeps the original stack; the catch in LoadLicense then
				// replaces m_License again.
				throw;
			}
		}
	
		/// <summary>
		/// Each local MAC string is hashed with CreateMD5HashFromMacAddress; an empty collection
		/// gives an empty list and therefore no match.
		/// </summary>
		private static ArrayList GetMD5MacAddresses()
		{
			ArrayList Md5Hashes = new ArrayList();
			StringCollection scMacAddresses = VelroRenLicense.GetLocalMacAddresses(true, true);
			// iterate the string collection
			foreach(string s in scMacAddresses)
			{
				// add the md5 calculation to the return value
				Md5Hashes.Add(VelroRenLicense.CreateMD5HashFromMacAddress(s));
			}
			return Md5Hashes;
		}

		private void ClearGracePeriodExpirationDateInFile(string sFile)
		{
			// The date passed here is discarded, because FormatDateForLicData substitutes the
			// current time when the flag is false.
			WriteGracePeriodExpirationDateToLicenseFile(sFile, false, DateTime.UtcNow);
		}

		private void SetGracePeriodExpirationDateInFile(string sFile, DateTime dt)
		{
			WriteGracePeriodExpirationDateToLicenseFile(sFile, true, dt);
		}

		/// <summary>
		/// Treats the file as a data section followed by a 16-byte MD5 of that section. It checks
		/// the hash, walks to the 18th record, overwrites 9 bytes there, recomputes the hash and
		/// rewrites the whole file; any exception is only traced.
		/// </summary>
		private void WriteGracePeriodExpirationDateToLicenseFile(string sFile, bool bUse, DateTime dtDateTime)
		{
			FileStream fs = null;
			BinaryReader br = null;
			try
			{
				fs = new FileStream(sFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
				br = new BinaryReader(fs);

				// Read data
				byte[] baLic = new byte[fs.Length];
				br.Read(baLic, 0, (int)fs.Length);

				// Divide MD5 string and check against the real MD5 hash
				byte[] baData = new byte[baLic.Length - 16];
				byte[] baMD5_UTF8 = new byte[16];
				Array.Copy(baLic, 0, baData, 0, baData.Length);
				Array.Copy(baLic, baData.Length, baMD5_UTF8, 0, baMD5_UTF8.Length);

				// Run MD5 calculation on binary data
				MD5 md5 = new MD5CryptoServiceProvider();
				byte[] baDataMD5_UTF8 = md5.ComputeHash(baData);

				// Compare the bytes in both MD5 codes
				if (false == VelroRenLicense.CompareByteArrays(baMD5_UTF8, baDataMD5_UTF8))
					throw new LicenseFileMD5ValidationException("The license file's MD5 calculated result does not equal it's stored result.");

				int nPosition = 0;
				byte data;
				int nLength;

				int nObject = 0;
				bool bUsesGracePeriodInLicFile = false;

				// Each record is one byte n, a 4-byte payload length L, n further bytes, then L
				// payload bytes; for example n=3 and L=9 spans 1+4+3+9=17 bytes.
				while (nPosition < baLic.Length)
				{
					data = baLic[nPosition++];
					nLength = VelroRenLicenseReader.GetInt32FromData(baLic, nPosition);
					nPosition += data + 4;

					nObject++;
					// Now we are at the uses grace period
					if (18 == nObject)
					{
						bUsesGracePeriodInLicFile = true;
						break;
					}

					// Skip object data
					nPosition += nLength;
				}

				if (!bUsesGracePeriodInLicFile)
					throw new ErrorParsingLicenseFileException("Error setting license data.");

				// Format the bytes we have to write just like it will appear in the file
				byte[] baWriteGraceData = FormatDateForLicData(bUse, dtDateTime);

				// Write the data
				for (int ii = 0; ii < baWriteGraceData.Length; ii++)
					baLic[nPosition++] = baWriteGraceData[ii];

				// Write the MD5 to the new data
				Array.Copy(baLic, 0, baData, 0, baData.Length);
				byte[] baDataMD5_NEW_UTF8 = md5.ComputeHash(baData);

				// Write out the 16 bytes of MD5 hash
				nPosition = baLic.Length - baDataMD5_NEW_UTF8.Length;
				for (int ii = 0; ii < baDataMD5_NEW_UTF8.Length; ii++)
					baLic[nPosition++] = baDataMD5_NEW_UTF8[ii];


				// Close the old file
				br.Close();
				fs.Close();

				// The read handle was closed first because it was opened with FileShare.None;
				// FileMode.Create truncates and the full buffer is written back.
				FileStream fsWrite = new FileStream(sFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
				BinaryWriter bw = new BinaryWriter(fsWrite);
				bw.Write(baLic);
				bw.Close();
				fsWrite.Close();
			}
			catch(Exception e)
			{
				Trace.WriteLine(e.ToString());
			}
			finally
			{
				// Covers exceptions thrown before the explicit Close calls; closing an already
				// closed stream again has no effect.
				if (null != br)
					br.Close();

				if (null != fs)
					fs.Close();
			}
		}

		/// <summary>
		/// Produces a flag byte followed by the 8 bytes of Ticks in BitConverter's machine byte
		/// order. When the flag is false, the date is replaced by local or UTC now, picked at
		/// random.
		/// </summary>
		private byte[] FormatDateForLicData(bool bUse, DateTime dt)
		{
			byte[] ret = new byte[9];

			if (false == bUse)
			{
				dt = ((GetRandomByte() % 2 != 0) ? DateTime.Now : DateTime.UtcNow);
			}

			ret[0] = CreateTrueOrFalseByte(bUse);

			byte[] baTicks = BitConverter.GetBytes(dt.Ticks);
			for(int ii = 0; ii < baTicks.Length; ii++)
				ret[ii + 1] = baTicks[ii];

			return ret;
		}

		/// <summary>
		/// Draws random bytes until the parity fits: odd encodes true, even encodes false.
		/// </summary>
		private byte CreateTrueOrFalseByte(bool bTrue)
		{
			byte ret = 0;

			// Run through the loop unitl we have the boolean value we need
			while (true)
			{
				ret = GetRandomByte();

				bool bIsEven = (0 == ret % 2);

				if (bTrue && bIsEven)
					continue;

				if (!bTrue && !bIsEven)
					continue;

				break;
			}

			return ret;
		}

		private byte GetRandomByte()
		{
			// Next returns a non-negative int; the cast keeps its low 8 bits, so any value 0 to
			// 255 can result.
			return (byte)m_Random.Next();
		}

		/// <summary>
		/// Compares every pair and stops at the first equal one; an empty list on either side gives
		/// false.
		/// </summary>
		private static bool FindByteArrayMatch(ArrayList ar1, ArrayList ar2)
		{
			foreach (byte[] b1 in ar1)
			{
				foreach (byte[] b2 in ar2)
					if (VelroRenLicense.CompareByteArrays(b1, b2))
					return true;
			}

			return false;
		}
	}
}
