/*
 * Keeps user interface options (per-event sound, notify window and flash flags, spell checking,
 * minimize-on-close and an away timeout) and stores them as strings through ConfigFile in one
 * config file. The constructor runs in a fixed order: UpdateConfigFile renames old tags in the
 * file, nine Notify entries are added with every flag on, and LoadOptionsFromFile then overwrites
 * them with stored values. Each notification's keys are built from its display name with spaces
 * removed, so LoadOptionsFromFile and SaveOptionsToFile agree only while those names stay
 * unchanged. Notify holds the three flags of one event, and GuiOptions reaches each Notify by its
 * list position.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

namespace FenvaLio.VelroRen
{
	public class GuiOptions
	{
		/// <summary>
		/// Relative path, so it resolves against the process's current directory.
		/// </summary>
		string m_sConfigFile = "VelroRen.Custom.config";

		#region Declarations

		bool m_bSpellCheckChat = false;
		public readonly string SpellCheckChatName = "Spell Check Chat Segments";

		bool m_bSpellCheckIM = false;
		public readonly string SpellCheckIMName = "Spell Check IM Segments";

		bool m_bMinimizeOnClose = true;
		public readonly string MinimizeOnCloseName = "Minimize On Close";

		bool m_bUsingAwayTimeout = true;
		/// <summary>
		/// Default of 300 seconds, kept when the config file has no away timeout entry.
		/// </summary>
		TimeSpan m_tsAwayTimeout = TimeSpan.FromSeconds(300);
		public readonly string AwayTimeoutName = "Away Timeout";

		ArrayList m_arNotifications = new ArrayList();

		#endregion


		public GuiOptions()
		{
			// Must run before LoadOptionsFromFile so that tags stored under older names are
			// already renamed when they are read.
			this.UpdateConfigFile();
			// The indexer and GetNotificationName cast NotificationType to a list position, so the
			// order of these Add calls must match the enum's integer values. The display names
			// also form the config keys, so renaming one orphans its stored values.
			m_arNotifications.Add(new Notify(NotificationType.NewVisitor, "New Visitor"));
			m_arNotifications.Add(new Notify(NotificationType.NewChat, "New Chat"));
			m_arNotifications.Add(new Notify(NotificationType.ChatSegments, "Chat Segements"));
			m_arNotifications.Add(new Notify(NotificationType.OperatorJoinChat, "Operator Join Chat"));
			m_arNotifications.Add(new Notify(NotificationType.CoachJoinChat, "Coach Join Chat"));
			m_arNotifications.Add(new Notify(NotificationType.ChatFinished, "Chat Finished"));
			m_arNotifications.Add(new Notify(NotificationType.AcceptTransfer, "Accept Transfer"));
			m_arNotifications.Add(new Notify(NotificationType.OperatorLogsIn, "Operator Logs In"));
			m_arNotifications.Add(new Notify(NotificationType.OperatorIM, "Operator IM"));
			
			LoadOptionsFromFile();
		}

		#region Properties

		/// <summary>
		/// Returns a new list, so callers cannot add or remove entries, but it holds the same
		/// Notify objects, so flag changes made through it reach these options.
		/// </summary>
		public ArrayList Notifications
		{
			get
			{
				ArrayList arNotifications_ = new ArrayList();
				foreach (Notify notify_ in m_arNotifications)
					arNotifications_.Add(notify_);
				return arNotifications_;
			}
		}

		/// <summary>
		/// Looks up the Notify at position (int)type and reads or writes one of its three flags.
		/// </summary>
		public bool this[NotificationType type, NotificationMeans means]
		{
			get
			{
				Notify notify_ = m_arNotifications[(int)type] as Notify;
				return notify_[means];
			}
			set
			{ 
				Notify notify_ = m_arNotifications[(int)type] as Notify;
				notify_.SetNotification(means, value);
			}
		}

		public bool SpellCheckChat { get { return m_bSpellCheckChat; } set { m_bSpellCheckChat = value; } }
		public bool SpellCheckIM { get { return m_bSpellCheckIM; } set { m_bSpellCheckIM = value; } }
		public bool MinimizeOnClose { get { return m_bMinimizeOnClose; } set { m_bMinimizeOnClose = value; } }
		public bool UsingAwayTimeout { get { return m_bUsingAwayTimeout; } set { m_bUsingAwayTimeout = value; } }
		public TimeSpan AwayTimeout { get { return m_tsAwayTimeout; } set { m_tsAwayTimeout = value; } }

		#endregion

		#region Methods

		public string GetNotificationName(NotificationType type)
		{
			Notify notify_ = m_arNotifications[(int)type] as Notify;
			return notify_.DisplayName;
		}

		#endregion

		#region Internal Methods

		public void LoadOptionsFromFile()
		{
			foreach (Notify notify_ in m_arNotifications)
			{
				// For "New Visitor" this gives "NewVisitor_Sound", the same key that
				// UpdateConfigFile produces and SaveOptionsToFile writes.
				string sSound_ = notify_.DisplayName.Replace(" ", "") + "_" + NotificationMeans.Sound.ToString();
				string sNotifyWnd_ = notify_.DisplayName.Replace(" ", "") + "_" + NotificationMeans.NotifyWnd.ToString();
				string sFlash_ = notify_.DisplayName.Replace(" ", "") + "_" + NotificationMeans.Flash.ToString();

				// Only an exact "YES" turns a flag on, so any other result turns it off,
				// overriding the constructor's default of on.
				notify_.SetNotification(NotificationMeans.Sound, ConfigFile.ReadFromConfig(m_sConfigFile, sSound_) == "YES");
				notify_.SetNotification(NotificationMeans.NotifyWnd, ConfigFile.ReadFromConfig(m_sConfigFile, sNotifyWnd_) == "YES");
				notify_.SetNotification(NotificationMeans.Flash, ConfigFile.ReadFromConfig(m_sConfigFile, sFlash_) == "YES");
			}

			SpellCheckChat = (ConfigFile.ReadFromConfig(m_sConfigFile, SpellCheckChatName.Replace(" ", "")) == "YES");
			SpellCheckIM = (ConfigFile.ReadFromConfig(m_sConfigFile, SpellCheckIMName.Replace(" ", "")) == "YES");

			string sMinimizeOnClose_ = ConfigFile.ReadFromConfig(m_sConfigFile, MinimizeOnCloseName.Replace(" ", ""));
			// Unlike the spell check options, this defaults to on: anything except an exact "NO",
			// including no value, gives true.
			MinimizeOnClose = (sMinimizeOnClose_ == null || sMinimizeOnClose_ != "NO");

			string sUsingAwayTimeout_ = ConfigFile.ReadFromConfig(m_sConfigFile, AwayTimeoutName.Replace(" ", ""));
			// A missing or empty entry leaves UsingAwayTimeout and AwayTimeout as they are.
			if (sUsingAwayTimeout_ != null && sUsingAwayTimeout_.Length > 0)
			{
				if (sUsingAwayTimeout_ == "NO")
				{
					UsingAwayTimeout = false;
					AwayTimeout = TimeSpan.MinValue;
				}
				else
				{
					try
					{
						// A stored "120" gives a 120-second timeout. Non-numeric text makes
						// int.Parse throw, and "0" or a negative number throws by hand, so both
						// reach the same catch and disable the timeout.
						int n_ = int.Parse(sUsingAwayTimeout_);
						if (n_ < 1)
							throw new Exception("Less than 1 away timeout string");
						AwayTimeout = TimeSpan.FromSeconds(n_);
					}
					catch (Exception)
					{
						UsingAwayTimeout = false;
						AwayTimeout = TimeSpan.MinValue;
					}
				}
			}
		}

		public void SaveOptionsToFile()
		{
			foreach (Notify notify_ in m_arNotifications)
			{
				string sSound_ = notify_.DisplayName.Replace(" ", "") + "_" + NotificationMeans.Sound.ToString();
				string sNotifyWnd_ = notify_.DisplayName.Replace(" ", "") + "_" + NotificationMeans.NotifyWnd.ToString();
				string sFlash_ = notify_.DisplayName.Replace(" ", "") + "_" + NotificationMeans.Flash.ToString();

				try
				{
					ConfigFile.WriteToConfig(m_sConfigFile, sSound_, (notify_[NotificationMeans.Sound] ? "YES" : "NO"));
					ConfigFile.WriteToConfig(m_sConfigFile, sNotifyWnd_, (notify_[NotificationMeans.NotifyWnd] ? "YES" : "NO"));
					ConfigFile.WriteToConfig(m_sConfigFile, sFlash_, (notify_[NotificationMeans.Flash] ? "YES" : "NO"));
				}
				catch (Exception ex_)
				{
					ex_.ToString();
				}
			}

			try
			{
				ConfigFile.WriteToConfig(m_sConfigFile, SpellCheckChatName.Replace(" ", ""), (SpellCheckChat ? "YES" : "NO"));
				ConfigFile.WriteToConfig(m_sConfigFile, SpellCheckIMName.Replace(" ", ""), (SpellCheckIM ? "YES" : "NO"));
				ConfigFile.WriteToConfig(m_sConfigFile, MinimizeOnCloseName.Replace(" ", ""), (MinimizeOnClose ? "YES" : "NO"));
				// A disabled timeout is written as "NO"; otherwise the seconds are written, for
				// example "300" for the default.
				string sUsingAwayTimeout_ = (UsingAwayTimeout ? AwayTimeout.TotalSeconds.ToString() : "NO");
				ConfigFile.WriteToConfig(m_sConfigFile, AwayTimeoutName.Replace(" ", ""), sUsingAwayTimeout_);
			}
			catch (Exception ex_)
			{
				ex_.ToString();
			}
		}

		/// <summary>
		/// Writes each notification as T or F in the order sound, notify window, flash.
		/// </summary>
		public void TraceOptions()
		{
			Trace.WriteLine("");
			Trace.WriteLine(SpellCheckChatName + " -\t" + SpellCheckChat);
			Trace.WriteLine(SpellCheckIMName + " -\t" + SpellCheckIM);
			Trace.WriteLine(MinimizeOnCloseName + " -\t" + MinimizeOnClose);
			Trace.WriteLine(AwayTimeoutName + " -\t" + UsingAwayTimeout + ": " + AwayTimeout.TotalSeconds);

			foreach (Notify notify_ in this.m_arNotifications)
				Trace.WriteLine(String.Format("{0} -\t\t{1}   {2}   {3}", notify_.DisplayName,
					(notify_[NotificationMeans.Sound] ? "T" : "F"),
					(notify_[NotificationMeans.NotifyWnd] ? "T" : "F"),
					(notify_[NotificationMeans.Flash] ? "T" : "F")));

			Trace.WriteLine("");
		}

		/// <summary>
		/// Reads the whole config file, replaces old element names with the names
		/// LoadOptionsFromFile expects, and writes the file back. If the read fails, s stays null
		/// and the file is left untouched. For example,
		/// "&lt;NewSessionSound&gt;YES&lt;/NewSessionSound&gt;" becomes
		/// "&lt;NewVisitor_Sound&gt;YES&lt;/NewVisitor_Sound&gt;".
		/// </summary>
		void UpdateConfigFile()
		{
			string s = null;
			StreamReader sr = null;
			try
			{
				sr = new StreamReader(m_sConfigFile);
				s = sr.ReadToEnd();
			}
			catch (Exception ex_)
			{
				Trace.WriteLine(ex_.ToString());
			}
			finally
			{
				if (sr != null)
					sr.Close();
			}

			if (s != null)
			{
				Hashtable ht_ = new Hashtable();
				ht_.Add("NewSessionSound", "NewVisitor_Sound");
				ht_.Add("NewChatSound", "NewChat_Sound");
				ht_.Add("ChatSegmentsSound", "ChatSegements_Sound");
				ht_.Add("JoinChatSound", "OperatorJoinChat_Sound");
				ht_.Add("JoinChatAsCoachSound", "CoachJoinChat_Sound");
				ht_.Add("ChatFinishedSound", "ChatFinished_Sound");
				ht_.Add("OperatorOnlineSound", "OperatorLogsIn_Sound");
				ht_.Add("TransferAcceptedSound", "AcceptTransfer_Sound");
				ht_.Add("OperatorIM", "OperatorIM_Sound");
					
				ht_.Add("NewSessionNotifyWnd", "NewVisitor_NotifyWnd");
				ht_.Add("NewChatNotifyWnd", "NewChat_NotifyWnd");
				ht_.Add("ChatSegmentsNotifyWnd", "ChatSegements_NotifyWnd");
				ht_.Add("JoinChatNotifyWnd", "OperatorJoinChat_NotifyWnd");
				ht_.Add("JoinChatAsCoachNotifyWnd", "CoachJoinChat_NotifyWnd");
				ht_.Add("ChatFinishedNotifyWnd", "ChatFinished_NotifyWnd");
				ht_.Add("OperatorOnlineNotifyWnd", "OperatorLogsIn_NotifyWnd");
				ht_.Add("TransferAcceptedNotifyWnd", "AcceptTransfer_NotifyWnd");
				ht_.Add("OperatorIMNotifyWnd", "OperatorIM_NotifyWnd");
			
				ht_.Add("MinimizeOnX", "MinimizeOnClose");

				foreach (System.Collections.DictionaryEntry de_ in ht_)
				{
					// The angle brackets limit each match to a whole tag name, so "<OperatorIM>"
					// does not also match "<OperatorIMNotifyWnd>".
					string sReplace_ = string.Format("<{0}>", de_.Key as string);
					string sWith_ = string.Format("<{0}>", de_.Value as string);
					string sReplaceTwo_ = string.Format("</{0}>", de_.Key as string);
					string sWithTwo_ = string.Format("</{0}>", de_.Value as string);
				
					s = s.Replace(sReplace_, sWith_);
					s = s.Replace(sReplaceTwo_, sWithTwo_);
				}

				StreamWriter sw = null;
				try
				{
					// The file is overwritten whenever it was read, even if no name was replaced.
					sw = new StreamWriter(m_sConfigFile);
					sw.Write(s);
				}
				catch (Exception ex_)
				{
					Trace.WriteLine(ex_.ToString());
				}
				finally
				{
					if (sw != null)
						sw.Close();
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// Holds the three on/off flags of one notification event, all on when constructed.
	/// </summary>
	public class Notify
	{
		public readonly NotificationType Type;
		public readonly string DisplayName;

		bool m_bSound;
		bool m_bNotifyWnd;
		bool m_bFlash;

		public Notify(NotificationType t, string sName)
		{
			Type = t;
			DisplayName = sName;
			m_bSound = true;
			m_bNotifyWnd = true;
			m_bFlash = true;
		}

		public bool this[int n]
		{
			get
			{
				return false;
			}
		}

		public void SetNotification(NotificationMeans means, bool bUse)
		{
			this[means] = bUse;
		}

		public bool this[NotificationMeans means]
		{
			get
			{
				switch (means)
				{
					case NotificationMeans.Sound:
						return m_bSound;
					case NotificationMeans.NotifyWnd:
						return m_bNotifyWnd;
					case NotificationMeans.Flash:
						return m_bFlash;
				}
				// Any NotificationMeans value other than the three handled gives false, and the
				// setter ignores it.
				return false;
			}
			set
			{
				switch (means)
				{
					case NotificationMeans.Sound:
						m_bSound = value;
						break;
					case NotificationMeans.NotifyWnd:
						m_bNotifyWnd = value;
						break;
					case NotificationMeans.Flash:
						m_bFlash = value;
						break;
				}
			}
		}
	}
}
