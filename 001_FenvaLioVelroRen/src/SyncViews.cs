/*
 * Holds the current site, session, last page, chat and sync action, each paired with the value it
 * held before. Every setter first copies the old value into its Prev field and then stores the new
 * one, so each Prev property only moves through its setter.
 */
namespace FenvaLio.VelroRen
{
	public class SyncViews
	{
		private Site				m_CurrentSite			= null;
		private GuiSiteSession		m_CurrentSession		= null;
		private GuiSiteSessionPage	m_LastPage				= null;
		private GuiChat				m_CurrentChat			= null;

		/// <summary>
		/// These start null and stay null until the matching setter runs a second time. Assigning
		/// the same object twice leaves Prev equal to the current value.
		/// </summary>
		private Site				m_PrevSite				= null;
		private GuiSiteSession		m_PrevSession			= null;
		private GuiSiteSessionPage	m_PrevLastPage			= null;
		private GuiChat				m_PrevChat				= null;

		private SyncAction			m_PrevSyncAction		= SyncAction.None;
		private SyncAction			m_SyncAction			= SyncAction.None;

		public SyncViews()
		{
		}

		public Site CurrentSite
		{
			get { return m_CurrentSite;}
			set { m_PrevSite = m_CurrentSite; m_CurrentSite = value;}
		}
		public GuiSiteSession CurrentSession
		{
			get { return m_CurrentSession;}
			set { m_PrevSession = m_CurrentSession; m_CurrentSession = value;}
		}
		public GuiSiteSessionPage LastPage
		{
			get { return m_LastPage;}
			set { m_PrevLastPage = m_LastPage; m_LastPage = value;}
		}
		public GuiChat CurrentChat
		{
			get { return m_CurrentChat;}
			set { m_PrevChat = m_CurrentChat; m_CurrentChat = value;}
		}
		public Site PrevSite
		{
			get { return m_PrevSite;}
		}
		public GuiSiteSession PrevSession
		{
			get { return m_PrevSession;}
		}
		public GuiSiteSessionPage PrevLastPage
		{
			get { return m_PrevLastPage;}
		}
		public GuiChat PrevChat
		{
			get { return m_PrevChat;}
		}
		public SyncAction PrevSyncAction
		{
			get { return m_PrevSyncAction;}
		}
		public SyncAction SyncAction
		{
			get { return m_SyncAction;}
			// Worked trace: setting X then Y leaves SyncAction as Y and PrevSyncAction as X.
			set { m_PrevSyncAction = m_SyncAction; m_SyncAction = value;}
		}
	}
}
