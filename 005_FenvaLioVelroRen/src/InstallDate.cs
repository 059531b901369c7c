using System;
using System.Text;
using System.Data;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Principal;

namespace FenvaLio.VelroRen
{
	/// <summary>
	/// Keeps the first-run UTC date in the registry and works out how many trial days remain from
	/// it.
	/// </summary>
	public class InstallDate
	{
		private TimeSpan	m_tsDemoPeriod;
		private DateTime	m_dtInstalled			= DateTime.MinValue;
		private int			m_nDaysLeftOnDemo		= -1;
		private string		m_sKeyName				= @"CLSID\{9D304AD5-E369-4777-A91D-2BCB6CF6E1C7}";
		private string		m_sSubKeyName			= @"Install";
		private string		m_sValueName			= @"Date";

		public InstallDate(TimeSpan tsDemoPeriod)
		{
			m_tsDemoPeriod = tsDemoPeriod;
		}

		public DateTime DateInstalled
		{
			get { return m_dtInstalled; }
		}

		public int DaysLeftOnDemo
		{
			get { return m_nDaysLeftOnDemo; }
		}

		public bool ValidateInstallationDate()
		{
			bool	bRet	= false;
			DateTime dtNow	= DateTime.UtcNow;

			RegistryKey key = null;
			try
			{
				// Locate registry key that has the install date
				key = Registry.ClassesRoot.OpenSubKey(m_sKeyName);
				if(null == key)
				{
					SetInstallDate(dtNow);
				}
				else
				{
					m_dtInstalled = GetInstallDate(key);

					DateTime dtInstalled = m_dtInstalled;

					// Set date parts to midnight
					dtNow		= new DateTime(dtNow.Year, dtNow.Month, dtNow.Day);
					dtInstalled = new DateTime(dtInstalled.Year, dtInstalled.Month, dtInstalled.Day);

					// Calculate number of days since installation
					TimeSpan tsDiff = dtNow - dtInstalled;


					// Calculate number of days left on demo
					m_nDaysLeftOnDemo = m_tsDemoPeriod.Days - tsDiff.Days;
					// Zero or fewer days logs an error and throws, so the method never returns
					// false in that case.
					if(m_nDaysLeftOnDemo <= 0)
					{
						m_nDaysLeftOnDemo = 0;

						string sError = "The VelroRen demo period has expired. Contact VelroRen as soon as possible to inquire about a license.";

						SmartEventLog.WriteEntry("VelroRen", sError, 
							EventLogEntryType.Error, 1302);

						throw new DemoExpiredException(sError, m_nDaysLeftOnDemo);
					}
				}
				bRet = true;
			}
			finally
			{
				if(null != key)
					key.Close();
			}

			return bRet;
		}

		private DateTime GetInstallDate(RegistryKey key)
		{
			DateTime dtRet = DateTime.MinValue; // Return value in UTC

			RegistryKey sub = null;
			try
			{
				// Open sub key that contains install date
				sub = key.OpenSubKey(m_sSubKeyName);

				byte[] bIn8, bDecrypted8;
				Int64 iDate;


				byte[] bIn = (byte[]) sub.GetValue(m_sValueName);

				// Pick the date bytes out of the stored data
				bIn8 = new byte[8] { bIn[0], bIn[2], bIn[5], bIn[9], bIn[14], bIn[20], bIn[27], bIn[35] };
				bDecrypted8 = bIn8;

				// Recover time
				iDate = BitConverter.ToInt64(bDecrypted8, 0);
				dtRet = new DateTime(iDate);

				// Verify that valid date has been retrieved
				DateTime dtMin = new DateTime(2004, 11, 1);
				DateTime dtMax = new DateTime(2014, 11, 1);
				// A date outside this range is rejected as unreadable rather than being used.
				if(dtRet < dtMin || dtRet > dtMax)
					throw new UnableToGetInstallDateException("Installation date of VelroRen is invalid.");
			}
			catch(Exception exc)
			{
				Trace.WriteLine(exc.ToString());
				string sError = @"Unable to get the installation date of VelroRen.";

				SmartEventLog.WriteEntry("VelroRen", sError, 
					EventLogEntryType.Error, 1311);

				// All failures come out as UnableToGetInstallDateException, and the range error is
				// rethrown without being wrapped.
				if(!(exc is UnableToGetInstallDateException))
					throw new UnableToGetInstallDateException(sError);
				else
					throw;
			}
			finally
			{
				if(null != sub)
					sub.Close();
			}

			return dtRet;
		}

		private void SetInstallDate(DateTime dtUtcNow)
		{
			// Create install date key
			RegistryKey cdKey	= null;
			RegistryKey subKey	= null;
			try
			{
				// Create install info key
				cdKey		= Registry.ClassesRoot.CreateSubKey(m_sKeyName);

				// Create install date key
				subKey		= cdKey.CreateSubKey(m_sSubKeyName);

				// Set hidden version of install date
				byte[] bDateBytes = CreateBinaryDateData(dtUtcNow);
				subKey.SetValue(m_sValueName, bDateBytes);

				// Return install date
				m_dtInstalled = dtUtcNow;

				// Full demo period left
				m_nDaysLeftOnDemo = m_tsDemoPeriod.Days;
			}
			catch
			{
				string sError =  @"Unable to set install date for VelroRen";
				
				SmartEventLog.WriteEntry("VelroRen", sError, 
					EventLogEntryType.Error, 1300);

				Trace.WriteLine(sError);
				throw new UnableToSetInstallDateException(sError);
			}
			finally
			{
				if(null != subKey)
					subKey.Close();

				if(null != cdKey)
					cdKey.Close();
			}
		}

		/// <summary>
		/// Writes the 8 tick bytes in order, with 0 to 7 random bytes before each one:
		/// 0+1+1+1+…+7+1 = 36, which fills the array exactly.
		/// </summary>
		private byte[] CreateBinaryDateData(DateTime dtDate)
		{
			// Hide the date in 36 bytes with a bunch of random bytes
			Random rand = new Random((int) DateTime.Now.Ticks);

			int nDateBytes = 36;

			byte[] bDate = BitConverter.GetBytes(dtDate.Ticks);
			byte[] bRet = new byte[nDateBytes];
			int i = 0, j = 0, k = 0;
			while(i < nDateBytes)
			{
				int n = k++;
				while(n-- > 0)
					bRet[i++] = (byte) rand.Next();

				bRet[i++] = bDate[j++]; // Store a bytes of the date in our 36 byte array
			}

			return bRet;
		}
	}
}
