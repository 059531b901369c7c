/*
 * Reads VelroRen service settings from named sections of the application configuration file,
 * fetching the section again on every property read. Each property looks up one key, treats null
 * or empty as absent, and falls back to a built-in default. Only the SQL connection string has no
 * default, and it throws ApplicationException when missing. Numeric values go through int.Parse
 * and are read as seconds, except for SyncMinFrequency in milliseconds and the port numbers. A
 * FormatException keeps the default; the port and IP properties also catch every other exception
 * and write it to the trace.
 */
using System;
using System.Configuration;
using System.Collections.Specialized;
using System.Net;
using System.Diagnostics;

namespace FenvaLio.VelroRen.WinService 
{
	// ---------------------------------------------------------------------
	/// <summary>
	/// Encapsulates collection of VelroRen Settings stored in the application config file.
	/// These settings are used to configure all major VelroRen.Service activity.
	/// </summary>
	public class VelroRenSettings
	{
		// ---------------------------------------------------------------------
		public VelroRenSettings() {}
		// ---------------------------------------------------------------------
		public string	SqlConnectionString 
		{
			// gets the connection string from the listed section
			get
			{
				// GetConfig returns null when the section is absent, and the as cast also gives
				// null for a section that is not a NameValueCollection. Either case leads to the
				// exception below.
				NameValueCollection config = ConfigurationSettings.GetConfig("velroRen/sqlSettings") as NameValueCollection;

				string sqlConnectionString = (null == config) ? null : config[ "sqlConnectionString" ];

				// An empty value counts as missing, so the service cannot start without an
				// explicit connection string.
				if (null == sqlConnectionString || "" == sqlConnectionString)
					throw new ApplicationException ("Invalid SqlConnection string in application config file.");

				return sqlConnectionString;

			}
		}
		// ---------------------------------------------------------------------
		public TimeSpan ConnectionInitTimeout
		{
			get
			{
				TimeSpan timeout = TimeSpan.FromSeconds(30);

				NameValueCollection config;
				if (null != (config = ConfigurationSettings.GetConfig("velroRen/networkSettings") as NameValueCollection))
				{
					string strConnectionInitTimeout = config[ "connectionInitTimeout"];
					// For example, "45" gives 45 seconds and "abc" keeps the 30-second default.
					// Only FormatException is caught, so other parse failures reach the caller.
					try { if (null != strConnectionInitTimeout && "" != strConnectionInitTimeout) timeout = TimeSpan.FromSeconds(int.Parse(strConnectionInitTimeout)); }
					catch (System.FormatException)
					{
					}
				}

				return timeout;

			}
		}
		// ---------------------------------------------------------------------
		public TimeSpan ConnectionInactivityTimeout
		{
			get
			{
				TimeSpan timeout = TimeSpan.FromSeconds(60);

				NameValueCollection config;
				if (null != (config = ConfigurationSettings.GetConfig("velroRen/networkSettings") as NameValueCollection))
				{
					string strConnectionInactivityTimeout = config[ "connectionInactivityTimeout"];
					// Same pattern with a 60-second default: a missing, empty or non-numeric value
					// keeps the default.
					try { if (null != strConnectionInactivityTimeout && "" != strConnectionInactivityTimeout) timeout = TimeSpan.FromSeconds(int.Parse(strConnectionInactivityTimeout)); }
					catch (System.FormatException)
					{
					}
				}

				return timeout;
			}
		}
		// ---------------------------------------------------------------------
		public TimeSpan UdpInterval
		{
			get
			{
				TimeSpan interval = TimeSpan.FromSeconds(10);

				NameValueCollection config;
				if (null != (config = ConfigurationSettings.GetConfig("velroRen/networkSettings") as NameValueCollection))
				{
					string strInterval = config[ "interval" ];
					// The interval value is read as whole seconds, so "5" gives a 5-second
					// interval, and an absent value gives 10 seconds.
					try {	if (null != strInterval && "" != strInterval)	interval = TimeSpan.FromSeconds(int.Parse(strInterval)); }
					catch ( System.FormatException )
					{
					}
				}

				return interval;
			}
		}
		// ---------------------------------------------------------------------
		public TimeSpan SyncMinFrequency
		{
			get
			{
				TimeSpan minFrequency = TimeSpan.FromMilliseconds(1000);

				NameValueCollection config;
				if (null != (config = ConfigurationSettings.GetConfig("velroRen/networkSettings") as NameValueCollection))
				{
					string strMinFrequency = config[ "minFrequency"];
					// The value is read as milliseconds rather than seconds. For example, "250"
					// gives a quarter of a second, and an absent value gives 1000 ms.
					try { if (null != strMinFrequency && "" != strMinFrequency) minFrequency = TimeSpan.FromMilliseconds(int.Parse(strMinFrequency)); }
					catch (System.FormatException)
					{
					}
				}

				return minFrequency;
			}
		}
		// ---------------------------------------------------------------------
		public int UdpListenerPort
		{
			get
			{
				int udpListenerPort = 0;

				NameValueCollection config;
				if (null != (config = ConfigurationSettings.GetConfig("velroRen/networkSettings") as NameValueCollection))
				{
					try 
					{
						string str = config[ "udpBind"];
						// A missing or unparsable value leaves 0. Every exception is caught and
						// traced here, so this getter does not throw on a bad value.
						if (null != str && "" != str) udpListenerPort = int.Parse(str); 
					}											
					catch (System.FormatException e)
					{
						Trace.WriteLine("UdpListenerPort FormatException: " + e.ToString());
					}
					catch (Exception e)
					{
						Trace.WriteLine("UdpListenerPort Exception: " + e.ToString());
					}
				}

				return udpListenerPort;
			}
		}
		// ---------------------------------------------------------------------
		public IPAddress UdpListenerIP
		{
			get
			{
				IPAddress udpListenerIP = IPAddress.Any;

				NameValueCollection config;
				if (null != (config = ConfigurationSettings.GetConfig("velroRen/networkSettings") as NameValueCollection))
				{
					try 
					{
						string str = config[ "ipBind"];
						if (null != str  && "" != str) udpListenerIP = IPAddress.Parse(str); 
					}											
					catch (System.FormatException e)
					{
						Trace.WriteLine("UdpListenerIp FormatException: " + e.ToString());
					}
					catch (Exception e)
					{
						Trace.WriteLine("UdpListenerIp Exception: " + e.ToString());
					}
				}

				return udpListenerIP;
			}
		}
		// ---------------------------------------------------------------------
		public string UdpPublishedListenerIP
		{
			get
			{
				// The published address is returned as written and not parsed, and it is null when
				// the key is absent or empty.
				string	udpPublishedListenerIp = null;

				NameValueCollection config;
				if (null != (config = ConfigurationSettings.GetConfig("velroRen/networkSettings") as NameValueCollection))
				{
					string str = config[ "ipPublish"];
					if (null != str && "" != str) udpPublishedListenerIp = str; 
				}

				return udpPublishedListenerIp;
			}
		}
		// ---------------------------------------------------------------------
		public int RemotingListenerPort
		{
			get
			{
				int remotingListenerPort = 0;

				NameValueCollection config;
				if (null != (config = ConfigurationSettings.GetConfig("velroRen/networkSettings") as NameValueCollection))
				{
					try 
					{
						string str = config[ "remotingBind"];
						// A missing or bad remotingBind value is traced and leaves 0.
						if (null != str && "" != str) remotingListenerPort = int.Parse(str); 
					}											
					catch (System.FormatException e)
					{
						Trace.WriteLine("RemotingListenerPort FormatException: " + e.ToString());
					}
					catch (Exception e)
					{
						Trace.WriteLine("RemotingListenerPort Exception: " + e.ToString());
					}
				}

				return remotingListenerPort;
			}
		}
		// ---------------------------------------------------------------------
		public int SpinCount
		{
			get
			{
				int spinCount = 250;

				NameValueCollection config;
				// spinCount lives in the misc section, not in networkSettings. Its default of 250
				// stays in place unless a value parses.
				if (null != (config = ConfigurationSettings.GetConfig("velroRen/misc") as NameValueCollection))
				{
					try
					{
						string val = config["spinCount"];
						if (null != val && "" != val)
							spinCount = int.Parse(val);
					}
					catch (System.FormatException)
					{
					}
				}


				return spinCount;
			}
		}
		// ---------------------------------------------------------------------
	}
	// ---------------------------------------------------------------------
}
