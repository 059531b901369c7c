// The service's shared objects (settings, licence, database accessor, UDP notifications, persistence,
// live data), created in dependency order by Init, and the one-second timer that drives them.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// Service-wide objects. Init() loads the licence from LicenseFileName (the demo install-date
	/// check included) and hands it to Init(VelroRenLicense), which creates the rest and starts
	/// the one-second timer.
	/// </summary>
	public static class Svc
	{
		// ------------------------------------------------------
		#region Data Members
		public const int MinLicenseVersion = 1;
		public const int MaxLicenseVersion = 1;

		private const int TimerPeriodMilliseconds = 1000;

		private static VelroRenSettings				_serverSettings;
		private static volatile VelroRenLicense		_license;
		private static DBAccessor					_dataBaseAccessor;
		private static NotificationMgr				_notificationManager;
		private static PersistentDataManager		_persistentDataMgr;
		private static LiveData.LiveDataMgr			_liveDataManager;

		private static readonly object	_timerLock = new object();
		private static Timer			_timer;
		// The licence whose timeout the operators were told about (each licence is told once).
		private static VelroRenLicense	_licenseTimeoutNotified;
		#endregion Data Members

		// Under Mono, the first use of System.Web's default encoder (HttpUtility) in an AppDomain of
		// its own, such as the one mono-service runs the service in, swaps the configuration system
		// for the web one, and the service's settings can no longer be read. Giving the encoder first
		// keeps the application's configuration.
		static Svc()
		{
			System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
		}

		// ------------------------------------------------------
		#region Properties
		public static VelroRenSettings ServerSettings
		{
			get { return _serverSettings; }
		}

		/// <summary>The licence in force; WebSvcMgr.InstallLicense replaces it.</summary>
		public static VelroRenLicense License
		{
			get { return _license; }
			set { _license = value; }
		}

		public static DBAccessor DataBaseAccessor
		{
			get { return _dataBaseAccessor; }
		}

		public static NotificationMgr NotificationManager
		{
			get { return _notificationManager; }
		}

		public static PersistentDataManager PersistentDataMgr
		{
			get { return _persistentDataMgr; }
		}

		public static LiveData.LiveDataMgr LiveDataManager
		{
			get { return _liveDataManager; }
		}

		/// <summary>The licence file, beside the service executable.</summary>
		public static string LicenseFileName
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelroRen.lic"); }
		}
		#endregion Properties

		// ------------------------------------------------------
		#region Commands
		/// <summary>
		/// Creates the settings, loads and validates the licence (LoadLicense throws when the
		/// service may not run), then Init(license).
		/// </summary>
		public static void Init()
		{
			_serverSettings = new VelroRenSettings();

			VelroRenLicenseImplementation impl = new VelroRenLicenseImplementation(MinLicenseVersion, MaxLicenseVersion);
			impl.LoadLicense(LicenseFileName);

			Init(impl.License);
		}

		/// <summary>
		/// Keeps the licence and creates, in the order they need each other, the database accessor,
		/// the UDP notification manager (listens from its constructor), the persistent data
		/// manager and the live data manager (loads the sites from the database), then starts
		/// the one-second timer. A timer of an earlier Init is stopped first.
		/// </summary>
		public static void Init(VelroRenLicense license)
		{
			if (null == license)
				throw new ArgumentNullException("license");

			Stop();

			if (null == _serverSettings)
				_serverSettings = new VelroRenSettings();
			_license = license;
			_licenseTimeoutNotified = null;

			_dataBaseAccessor = new DBAccessor();
			_notificationManager = new NotificationMgr();
			_persistentDataMgr = new PersistentDataManager();
			_liveDataManager = new LiveData.LiveDataMgr();

			lock (_timerLock)
			{
				_timer = new Timer(new TimerCallback(OnTimer), null, TimerPeriodMilliseconds, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Stops the one-second timer and drops its subscribers (the objects of this Init).
		/// The database thread pool is closed separately (DataBaseAccessor.CloseThreadPool).
		/// </summary>
		public static void Stop()
		{
			lock (_timerLock)
			{
				if (null != _timer)
				{
					_timer.Dispose();
					_timer = null;
				}
				SvcOneSecondTimerEvent = null;
			}
		}
		#endregion Commands

		// ------------------------------------------------------
		#region Private methods
		/// <summary>
		/// One tick: raises SvcOneSecondTimerEvent (each subscriber on its own, so one failing
		/// does not stop the others), checks the licence timeout, then schedules the next tick,
		/// so ticks never overlap.
		/// </summary>
		private static void OnTimer(object state)
		{
			try
			{
				SvcOneSecondTimerEventArgs args = new SvcOneSecondTimerEventArgs();
				args.CurrentTime = DateTime.UtcNow;

				SvcOneSecondTimerEventHandler handlers = SvcOneSecondTimerEvent;
				if (null != handlers)
				{
					foreach (SvcOneSecondTimerEventHandler handler in handlers.GetInvocationList())
					{
						try
						{
							handler(null, args);
						}
						catch (Exception e)
						{
							Trace.WriteLine("Svc one-second timer - subscriber failed: " + e.ToString());
						}
					}
				}

				CheckLicenseTimeout(args.CurrentTime);
			}
			catch (Exception e)
			{
				Trace.WriteLine("Svc one-second timer failed: " + e.ToString());
			}
			finally
			{
				lock (_timerLock)
				{
					if (null != _timer)
						_timer.Change(TimerPeriodMilliseconds, Timeout.Infinite);
				}
			}
		}

		/// <summary>
		/// When a licence that runs out (demo, expiring or grace period: UsingTimeout) reaches its
		/// Timeout, the logged-in operators are told once.
		/// </summary>
		private static void CheckLicenseTimeout(DateTime nowUtc)
		{
			VelroRenLicense license = _license;
			if (null == license || !license.UsingTimeout || nowUtc < license.Timeout)
				return;
			if (object.ReferenceEquals(license, _licenseTimeoutNotified))
				return;
			LiveData.LiveDataMgr liveDataManager = _liveDataManager;
			if (null == liveDataManager)
				return;

			_licenseTimeoutNotified = license;
			string message = "The VelroRen license ran out on " + license.Timeout.ToString("u")
				+ ". Contact VelroRen to purchase a full license.";
			Trace.WriteLine("Svc - " + message);
			liveDataManager.ClientGuiManager.NotifyOperatorsOfLicenseTimeout(message);
		}
		#endregion Private methods

		// ------------------------------------------------------
		#region Events
		/// <summary>Raised about once a second on a timer thread; ticks do not overlap.</summary>
		public static event SvcOneSecondTimerEventHandler SvcOneSecondTimerEvent;

		public delegate void SvcOneSecondTimerEventHandler(object sender, SvcOneSecondTimerEventArgs args);

		public sealed class SvcOneSecondTimerEventArgs : EventArgs
		{
			private DateTime _currentTime;

			/// <summary>Time of the tick (UTC).</summary>
			public DateTime CurrentTime
			{
				get { return _currentTime; }
				set { _currentTime = value; }
			}
		}
		#endregion Events
	}
}
