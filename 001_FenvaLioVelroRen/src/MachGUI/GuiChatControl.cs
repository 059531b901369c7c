/*
 * Runs one chat or instant-message conversation for an operator. Two embedded web browsers show
 * the transcript and either the surveys or the IM history, a text box takes the reply, and the
 * button and key handlers turn that reply into events for the host to send. The chat constructor
 * leaves the controls disabled until a GuiChat is assigned through Chat; that setter saves the
 * departing chat's unsent text and private flag, redraws the new chat, and subscribes to its
 * typing and survey events. A self-restarting timer compares the last keystroke with a five-second
 * window and raises TypingStatus when this operator's typing state flips. Each write goes through
 * a browser's HTML document, so both browsers are first sent to about:blank.
 */
using System;
using System.ComponentModel;
using System.Collections;

using System.Diagnostics;
using System.Drawing;
using System.Web;
using System.Timers;
using System.Windows.Forms;


using System.Reflection;
using Microsoft.Win32;


using mshtml;

namespace FenvaLio.VelroRen.MachGUI
{
	public class GuiChatControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Chooses where WriteChatSegmentToWin leaves the view after it appends text; every caller
		/// in this class passes ScrollToBottomOfSeg.
		/// </summary>
		public enum ScrollType
		{
			/// <summary>
			/// **NoScroll**
			/// Do not do any scrolling at all.
			/// </summary>
			NoScroll,
			/// <summary>
			/// **ScrollToTopOfSeg**
			/// Scroll to the top of the latest segment.
			/// </summary>
			/// <remarks>
			/// **ScrollToTopOfSeg**
			/// Scroll to the top of the latest segment.
			/// </remarks>
			ScrollToTopOfSeg,
			/// <summary>
			/// **ScrollToBottomOfSeg**
			/// Scroll to the bottom of the latest segment.
			/// </summary>
			/// <remarks>
			/// **ScrollToBottomOfSeg**
			/// Scroll to the bottom of the latest segment.
			/// </remarks>
			ScrollToBottomOfSeg
		};

      /// <summary>
      /// Carries what the host needs to send a URL into a chat. Only m_btnPushURL_Click builds one,
      /// from the current chat's identifiers and the dialog's full URL.
      /// </summary>
      public class PushURLEventArgs : EventArgs
      {
         public readonly int ChatID;
         public readonly string ChatName;
         public readonly string URL;
         public readonly int SiteID;
         public readonly Guid SessionGuid;
         public readonly bool Push;		// If true then push this page to the visitor 

         public PushURLEventArgs( int nChatID, string sChatName, Guid guidSession, int nSiteID,
            string sURL, bool bPush )
         {
            ChatID			= nChatID;
            ChatName		   = sChatName;
            SessionGuid		= guidSession;
            SiteID			= nSiteID;
            URL			   = sURL;
            Push			   = bPush;
         }
      }

      public class TypingStatusEventArgs : EventArgs
      {
         public readonly int ChatID;
         public readonly bool Typing;

         public TypingStatusEventArgs(int nChatID, bool bTyping)
         {
            ChatID = nChatID;
            Typing = bTyping;
         }
      }

      public class IMEventArgs : EventArgs
      {
         public readonly string Message;

         public IMEventArgs(string sMessage)
         {
            Message = sMessage;
         }
      }

      public class ChatEventArgs : EventArgs
      {
         public readonly bool Private;
         public readonly int ChatID;
         public readonly string Message;
         public readonly string From;
         public readonly string ChatName;


         public ChatEventArgs(string sFrom, string sMessage, bool bPrivate, int nChatID, string sChatName)
         {
            Private = bPrivate;
            ChatID = nChatID;
            From = sFrom;
            Message = sMessage;
            ChatName = sChatName;
         }
      }

      public delegate void PushURLEventHandler(object sender, PushURLEventArgs e);
      public delegate void TypingStatusEventHandler(object sender, TypingStatusEventArgs e);
      public delegate void GetIMHistoryEventHandler(object sender, System.EventArgs e);
      public delegate void IMEventHandler(object sender, IMEventArgs e);
      public delegate void ChatEventHandler(object sender, ChatEventArgs e);

      /// <summary>
      /// Each On... method below raises its event only when a handler is attached, with this
      /// control as the sender.
      /// </summary>
      public event PushURLEventHandler PushURL;
      protected virtual void OnPushURL(PushURLEventArgs e)
      {
         if( null != PushURL )
            PushURL( this, e );
      }
      public event TypingStatusEventHandler TypingStatus;
      protected virtual void OnTypingStatus(TypingStatusEventArgs e)
      {
         // Typing notices are not raised while the current chat is marked private, and this check
         // reads m_Chat, so a chat must be assigned before the call.
         if( (null != TypingStatus) && (false == m_Chat.Private) )
            TypingStatus( this, e );
      }
      public event GetIMHistoryEventHandler GetIMHistory;
      protected virtual void OnGetIMHistory()
      {
         if( null != GetIMHistory )
            GetIMHistory( this, new EventArgs() );
      }
      public event IMEventHandler SendingIM;
      protected virtual void OnSendingIM(IMEventArgs e)
      {
         if( null != SendingIM )
            SendingIM( this, e );
      }
      public event ChatEventHandler SendingText;
      protected virtual void OnSendingText(ChatEventArgs e)
      {
         if( null != SendingText )
            SendingText( this, e );
      }

		
		/// <summary>
		/// GUI shows whichever Chat object is setted to it.  GUI doesn't monitor
		/// or modify the Chat list.  It doesn't need the list.
		/// </summary>
		private GuiChat m_Chat = null;
      /// <summary>
      /// Compared with the chat's participating operator IDs to decide whether the reply controls
      /// are enabled for this operator.
      /// </summary>
      private int m_nOperatorID = -1;			// ID of logged in operator
      private ImageList m_img16x16 = new ImageList();		// Container for small images
      /// <summary>
      /// Drives TimerProc, which works out whether this operator is typing.
      /// </summary>
      private System.Timers.Timer m_Timer = new System.Timers.Timer();
      /// <summary>
      /// Typing counts as active while the last keystroke is no older than this. With five seconds,
      /// a key pressed 3 seconds ago still reads as typing, and one pressed 6 seconds ago does not.
      /// </summary>
      private TimeSpan m_tsKeystrokeTimeout = TimeSpan.FromSeconds(5);
      /// <summary>
      /// UTC time of the last keystroke other than Enter. MinValue means no keystroke since the
      /// last send or chat switch, which TimerProc reads as a very large gap and so as not typing.
      /// </summary>
      private DateTime m_dtLastKeystroke = DateTime.MinValue;
      /// <summary>
      /// Set only by the IM constructor. It switches sending, the spell-check option, the tab icons
      /// and the typing notices over to IM behaviour.
      /// </summary>
      private bool m_bUsingForIM = false;
      private string m_sWebSvcUrl = "";
      private GuiOptions m_Options = null;
		private System.ComponentModel.Container components = null;
		private TabPage m_tpChatText;
		private AxSHDocVw.AxWebBrowser m_ChatDisplay;
		private Panel m_panelTypingStatus;
		private Label m_lblVisitorTyping;
		private Label m_lblOperatorTyping;
		private Splitter splitter1;
		private TextBox txtChatMessage;
		private Panel m_panelButtons;
		private Button m_btnPushURL;
		private Button m_btnSpellCheck;
		private CheckBox m_chkPrivate;
		private Button m_btnSend;
		private TabPage m_tpSurveysOrIMHistory;
		private AxSHDocVw.AxWebBrowser m_SurveyOrIMHistory;
		private Panel m_panelIMHistory;
		private Button m_btnGetIMHistory;
		private TabControl m_TabPages;
      /// <summary>
      /// These flags make the first IM write and the first history write clear their browser before
      /// appending.
      /// </summary>
      private bool m_bFirstIM = true;
      private bool m_bFirstIMHistory = true;
      private C1.Win.C1Spell.C1Spell	m_SpellCheck = new C1.Win.C1Spell.C1Spell();
      private CannedResponses m_CannedResponses = null;


		/// <summary>
		/// Builds the chat form at the given position and size. The reply controls and the IM
		/// history button panel stay off until a chat is assigned, and the timer starts right away.
		/// </summary>
		public GuiChatControl(ref GuiOptions options, string sName, int X, int Y,int H, int W)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			this.CreateControl();

			this.Location = new Point(X, Y);
			this.Size = new Size(W,H);
			this.Enabled = true;
			this.Name = sName;
			this.Visible = true;

         InitChatControlDocument();
         EnableChatControls( false, false );
         m_panelIMHistory.Visible = false;
         this.m_tpSurveysOrIMHistory.Text = "Survey";
         m_Options = options;
         InitTimer(); 
		}

      /// <summary>
      /// Builds the IM form. The flag is set before anything else so that the Load handler picks
      /// the IM tab icons and focuses the text box. The push-URL button and the private box are
      /// hidden because IM sending does not use them.
      /// </summary>
      public GuiChatControl(ref GuiOptions options, string sOperatorLogin)
      {
         m_bUsingForIM = true;

         // This call is required by the Windows.Forms Designer.
         InitializeComponent();
			
         this.CreateControl();

         this.Enabled = true;
         this.Name = sOperatorLogin + " - Operator IM";
         this.Visible = true;
         this.m_tpChatText.Text = "IM Conversation";
         this.m_tpSurveysOrIMHistory.Text = "History";
         this.m_TabPages.Appearance = TabAppearance.Normal;

         InitChatControlDocument();
         EnableChatControls( true, false );
         m_btnPushURL.Visible = false;
         m_chkPrivate.Visible = false;
         m_Options = options;
         InitTimer(); 
      }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GuiChatControl));
			this.m_tpChatText = new System.Windows.Forms.TabPage();
			this.m_ChatDisplay = new AxSHDocVw.AxWebBrowser();
			this.m_panelTypingStatus = new System.Windows.Forms.Panel();
			this.m_lblVisitorTyping = new System.Windows.Forms.Label();
			this.m_lblOperatorTyping = new System.Windows.Forms.Label();
			this.m_chkPrivate = new System.Windows.Forms.CheckBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.txtChatMessage = new System.Windows.Forms.TextBox();
			this.m_panelButtons = new System.Windows.Forms.Panel();
			this.m_btnPushURL = new System.Windows.Forms.Button();
			this.m_btnSpellCheck = new System.Windows.Forms.Button();
			this.m_btnSend = new System.Windows.Forms.Button();
			this.m_tpSurveysOrIMHistory = new System.Windows.Forms.TabPage();
			this.m_SurveyOrIMHistory = new AxSHDocVw.AxWebBrowser();
			this.m_panelIMHistory = new System.Windows.Forms.Panel();
			this.m_btnGetIMHistory = new System.Windows.Forms.Button();
			this.m_TabPages = new System.Windows.Forms.TabControl();
			this.m_tpChatText.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_ChatDisplay)).BeginInit();
			this.m_panelTypingStatus.SuspendLayout();
			this.m_panelButtons.SuspendLayout();
			this.m_tpSurveysOrIMHistory.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_SurveyOrIMHistory)).BeginInit();
			this.m_panelIMHistory.SuspendLayout();
			this.m_TabPages.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_tpChatText
			// 
			this.m_tpChatText.Controls.Add(this.m_ChatDisplay);
			this.m_tpChatText.Controls.Add(this.m_panelTypingStatus);
			this.m_tpChatText.Controls.Add(this.splitter1);
			this.m_tpChatText.Controls.Add(this.txtChatMessage);
			this.m_tpChatText.Controls.Add(this.m_panelButtons);
			this.m_tpChatText.Location = new System.Drawing.Point(4, 25);
			this.m_tpChatText.Name = "m_tpChatText";
			this.m_tpChatText.Size = new System.Drawing.Size(520, 243);
			this.m_tpChatText.TabIndex = 0;
			this.m_tpChatText.Text = "Chat Text";
			// 
			// m_ChatDisplay
			// 
			this.m_ChatDisplay.ContainingControl = this;
			this.m_ChatDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_ChatDisplay.Enabled = true;
			this.m_ChatDisplay.Location = new System.Drawing.Point(0, 0);
			this.m_ChatDisplay.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("m_ChatDisplay.OcxState")));
			this.m_ChatDisplay.Size = new System.Drawing.Size(520, 141);
			this.m_ChatDisplay.TabIndex = 5;
			this.m_ChatDisplay.TabStop = false;
			this.m_ChatDisplay.Enter += new System.EventHandler(this.m_ChatBrowser_Enter);
			this.m_ChatDisplay.GotFocus += new System.EventHandler(this.m_ChatBrowser_GotFocus);
			this.m_ChatDisplay.Leave += new System.EventHandler(this.m_ChatBrowser_Leave);
			// 
			// m_panelTypingStatus
			// 
			this.m_panelTypingStatus.Controls.Add(this.m_lblVisitorTyping);
			this.m_panelTypingStatus.Controls.Add(this.m_lblOperatorTyping);
			this.m_panelTypingStatus.Controls.Add(this.m_chkPrivate);
			this.m_panelTypingStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_panelTypingStatus.Location = new System.Drawing.Point(0, 141);
			this.m_panelTypingStatus.Name = "m_panelTypingStatus";
			this.m_panelTypingStatus.Size = new System.Drawing.Size(520, 16);
			this.m_panelTypingStatus.TabIndex = 7;
			// 
			// m_lblVisitorTyping
			// 
			this.m_lblVisitorTyping.Location = new System.Drawing.Point(8, 2);
			this.m_lblVisitorTyping.Name = "m_lblVisitorTyping";
			this.m_lblVisitorTyping.Size = new System.Drawing.Size(88, 14);	// 14 high: Mono draws no line that does not fit
			this.m_lblVisitorTyping.TabIndex = 5;
			this.m_lblVisitorTyping.Text = "Visitor typing";
			// 
			// m_lblOperatorTyping
			// 
			this.m_lblOperatorTyping.BackColor = System.Drawing.SystemColors.Control;
			this.m_lblOperatorTyping.Location = new System.Drawing.Point(96, 2);
			this.m_lblOperatorTyping.Name = "m_lblOperatorTyping";
			this.m_lblOperatorTyping.Size = new System.Drawing.Size(112, 14);
			this.m_lblOperatorTyping.TabIndex = 6;
			this.m_lblOperatorTyping.Text = "Operator typing";
			// 
			// m_chkPrivate
			// 
			this.m_chkPrivate.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_chkPrivate.BackColor = System.Drawing.SystemColors.Control;
			this.m_chkPrivate.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_chkPrivate.Location = new System.Drawing.Point(456, 2);
			this.m_chkPrivate.Name = "m_chkPrivate";
			this.m_chkPrivate.Size = new System.Drawing.Size(55, 14);
			this.m_chkPrivate.TabIndex = 4;
			this.m_chkPrivate.Text = "&Private";
			this.m_chkPrivate.CheckStateChanged += new System.EventHandler(this.chkPrivate_CheckStateChanged);
			// 
			// splitter1
			// 
			this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(0, 157);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(520, 6);
			this.splitter1.TabIndex = 8;
			this.splitter1.TabStop = false;
			// 
			// txtChatMessage
			// 
			this.txtChatMessage.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.txtChatMessage.ForeColor = System.Drawing.SystemColors.WindowText;
			this.txtChatMessage.Location = new System.Drawing.Point(0, 163);
			this.txtChatMessage.MaxLength = 1024;
			this.txtChatMessage.Multiline = true;
			this.txtChatMessage.Name = "txtChatMessage";
			this.txtChatMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtChatMessage.Size = new System.Drawing.Size(520, 40);
			this.txtChatMessage.TabIndex = 0;
			this.txtChatMessage.Text = "";
			this.txtChatMessage.GotFocus += new System.EventHandler(this.txtChatMessage_GotFocus);
			this.txtChatMessage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtChatMessage_KeyPress);
			this.txtChatMessage.Leave += new System.EventHandler(this.txtChatMessage_Leave);
			this.txtChatMessage.Enter += new System.EventHandler(this.txtChatMessage_Enter);
			// 
			// m_panelButtons
			// 
			this.m_panelButtons.Controls.Add(this.m_btnPushURL);
			this.m_panelButtons.Controls.Add(this.m_btnSpellCheck);
			this.m_panelButtons.Controls.Add(this.m_btnSend);
			this.m_panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_panelButtons.Location = new System.Drawing.Point(0, 203);
			this.m_panelButtons.Name = "m_panelButtons";
			this.m_panelButtons.Size = new System.Drawing.Size(520, 40);
			this.m_panelButtons.TabIndex = 1;
			// 
			// m_btnPushURL
			// 
			this.m_btnPushURL.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_btnPushURL.BackColor = System.Drawing.SystemColors.ControlLight;
			this.m_btnPushURL.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_btnPushURL.Image = ((System.Drawing.Image)(resources.GetObject("m_btnPushURL.Image")));
			this.m_btnPushURL.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnPushURL.Location = new System.Drawing.Point(232, 8);
			this.m_btnPushURL.Name = "m_btnPushURL";
			this.m_btnPushURL.Size = new System.Drawing.Size(80, 30);
			this.m_btnPushURL.TabIndex = 8;
			this.m_btnPushURL.Text = "            &URL";
			this.m_btnPushURL.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnPushURL.Click += new System.EventHandler(this.m_btnPushURL_Click);
			// 
			// m_btnSpellCheck
			// 
			this.m_btnSpellCheck.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_btnSpellCheck.BackColor = System.Drawing.SystemColors.ControlLight;
			this.m_btnSpellCheck.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_btnSpellCheck.Image = ((System.Drawing.Image)(resources.GetObject("m_btnSpellCheck.Image")));
			this.m_btnSpellCheck.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnSpellCheck.Location = new System.Drawing.Point(320, 8);
			this.m_btnSpellCheck.Name = "m_btnSpellCheck";
			this.m_btnSpellCheck.Size = new System.Drawing.Size(80, 30);
			this.m_btnSpellCheck.TabIndex = 7;
			this.m_btnSpellCheck.Text = "Spelling";
			this.m_btnSpellCheck.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_btnSpellCheck.Click += new System.EventHandler(this.btnSpellCheck_Click);
			// 
			// m_btnSend
			// 
			this.m_btnSend.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_btnSend.BackColor = System.Drawing.SystemColors.ControlLight;
			this.m_btnSend.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_btnSend.Image = ((System.Drawing.Image)(resources.GetObject("m_btnSend.Image")));
			this.m_btnSend.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnSend.Location = new System.Drawing.Point(440, 8);
			this.m_btnSend.Name = "m_btnSend";
			this.m_btnSend.Size = new System.Drawing.Size(80, 30);
			this.m_btnSend.TabIndex = 2;
			this.m_btnSend.Text = "           Send";
			this.m_btnSend.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// m_tpSurveysOrIMHistory
			// 
			this.m_tpSurveysOrIMHistory.Controls.Add(this.m_SurveyOrIMHistory);
			this.m_tpSurveysOrIMHistory.Controls.Add(this.m_panelIMHistory);
			this.m_tpSurveysOrIMHistory.Location = new System.Drawing.Point(4, 25);
			this.m_tpSurveysOrIMHistory.Name = "m_tpSurveysOrIMHistory";
			this.m_tpSurveysOrIMHistory.Size = new System.Drawing.Size(520, 243);
			this.m_tpSurveysOrIMHistory.TabIndex = 1;
			this.m_tpSurveysOrIMHistory.Text = "Surveys Or IM History";
			this.m_tpSurveysOrIMHistory.Click += new System.EventHandler(this.m_tpDetails_Click);
			this.m_tpSurveysOrIMHistory.Enter += new System.EventHandler(this.m_tpDetails_Enter);
			// 
			// m_SurveyOrIMHistory
			// 
			this.m_SurveyOrIMHistory.ContainingControl = this;
			this.m_SurveyOrIMHistory.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_SurveyOrIMHistory.Enabled = true;
			this.m_SurveyOrIMHistory.Location = new System.Drawing.Point(0, 0);
			this.m_SurveyOrIMHistory.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("m_SurveyOrIMHistory.OcxState")));
			this.m_SurveyOrIMHistory.Size = new System.Drawing.Size(520, 203);
			this.m_SurveyOrIMHistory.TabIndex = 6;
			this.m_SurveyOrIMHistory.TabStop = false;
			// 
			// m_panelIMHistory
			// 
			this.m_panelIMHistory.Controls.Add(this.m_btnGetIMHistory);
			this.m_panelIMHistory.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_panelIMHistory.Location = new System.Drawing.Point(0, 203);
			this.m_panelIMHistory.Name = "m_panelIMHistory";
			this.m_panelIMHistory.Size = new System.Drawing.Size(520, 40);
			this.m_panelIMHistory.TabIndex = 7;
			// 
			// m_btnGetIMHistory
			// 
			this.m_btnGetIMHistory.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_btnGetIMHistory.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_btnGetIMHistory.Image = ((System.Drawing.Image)(resources.GetObject("m_btnGetIMHistory.Image")));
			this.m_btnGetIMHistory.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_btnGetIMHistory.Location = new System.Drawing.Point(424, 8);
			this.m_btnGetIMHistory.Name = "m_btnGetIMHistory";
			this.m_btnGetIMHistory.Size = new System.Drawing.Size(96, 30);
			this.m_btnGetIMHistory.TabIndex = 0;
			this.m_btnGetIMHistory.Text = "Get &History";
			this.m_btnGetIMHistory.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_btnGetIMHistory.Click += new System.EventHandler(this.m_btnGetIMHistory_Click);
			// 
			// m_TabPages
			// 
			this.m_TabPages.Appearance = System.Windows.Forms.TabAppearance.Buttons;
			this.m_TabPages.Controls.Add(this.m_tpChatText);
			this.m_TabPages.Controls.Add(this.m_tpSurveysOrIMHistory);
			this.m_TabPages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_TabPages.ItemSize = new System.Drawing.Size(58, 21);
			this.m_TabPages.Location = new System.Drawing.Point(0, 0);
			this.m_TabPages.Multiline = true;
			this.m_TabPages.Name = "m_TabPages";
			this.m_TabPages.SelectedIndex = 0;
			this.m_TabPages.Size = new System.Drawing.Size(528, 272);
			this.m_TabPages.TabIndex = 6;
			// 
			// GuiChatControl
			// 
			this.Controls.Add(this.m_TabPages);
			this.Name = "GuiChatControl";
			this.Size = new System.Drawing.Size(528, 272);
			this.Load += new System.EventHandler(this.GuiChatControl_Load);
			this.m_tpChatText.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_ChatDisplay)).EndInit();
			this.m_panelTypingStatus.ResumeLayout(false);
			this.m_panelButtons.ResumeLayout(false);
			this.m_tpSurveysOrIMHistory.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_SurveyOrIMHistory)).EndInit();
			this.m_panelIMHistory.ResumeLayout(false);
			this.m_TabPages.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

      #region Properties

      public string WebSvcUrl
      {
         get
         {
            string sUrl;
            lock( m_sWebSvcUrl )
            {
               sUrl = m_sWebSvcUrl;
            }
            return sUrl;
         }
         set
         {
            lock( m_sWebSvcUrl )
            {
               m_sWebSvcUrl = value;
            }
         }
      }

      /// <summary>
      /// Supplies the URL entries for the push-URL dialog; m_btnPushURL_Click does nothing while
      /// this is null.
      /// </summary>
      public CannedResponses Responses
      {
         get
         {
            if( null == m_CannedResponses )
               return null;

            CannedResponses responses;
            lock( m_CannedResponses )
            {
               responses = m_CannedResponses;
            }
            return responses;
         }
         set
         {
            if( null == m_CannedResponses )
               m_CannedResponses = value;
            else
            {
               lock( m_CannedResponses )
               {
                  m_CannedResponses = value;
               }
            }
         }
      }

      public int OperatorID
      {
         get { return System.Threading.Interlocked.Exchange( ref m_nOperatorID, m_nOperatorID ); }
         set { System.Threading.Interlocked.Exchange( ref m_nOperatorID, value ); }
      }

      /// <summary>
      /// Assigning a chat switches the whole view to it. Assigning the chat that is already shown
      /// changes nothing, and assigning null clears and disables the view.
      /// </summary>
      public GuiChat Chat
      {
         get
         {
            if( null == m_Chat )
               return null;

            GuiChat chat;
            lock( m_Chat )
            {
               chat = m_Chat;
            }
            return chat;
         }
         set
         {
            // The old chat is captured before the swap, so the finally block unlocks the same
            // object it locked even though m_Chat changes inside.
            object oChatLock = m_Chat;
            if( null != oChatLock )
               System.Threading.Monitor.Enter( oChatLock );
            try
            {
               lock( m_chkPrivate )
               {
                  lock( txtChatMessage )
                  {
                     if( false == object.ReferenceEquals( m_Chat, value ) )
                     {
                        // Save the state of the chat being left
                        if( null != m_Chat )
                        {
                           // Stores the departing chat's half-written reply and private setting so
                           // they come back when that chat is shown again.
                           m_Chat.UnsentText = txtChatMessage.Text;
                           m_Chat.Private = m_chkPrivate.Checked;
                           // Tells the other participants that this operator stopped typing, since
                           // the timer will only watch the new chat from now on.
                           if( m_Chat.ThisOperatorIsTyping )
                           {
                              OnTypingStatus( new TypingStatusEventArgs( m_Chat.ChatID, false ) );
                              m_Chat.ThisOperatorIsTyping = false;
                           }
                           // Unhooks the departing chat so that its typing and survey changes no
                           // longer update this view.
                           m_Chat.TypingStatusChanged -= new GuiChat.TypingStatusChangedEventHandler( OnTypingStatusChanged );
                           m_Chat.SurveyChanged -= new GuiChat.SurveyChangedEventHandler( OnSurveyChanged );
                        }

                        m_Chat = value;

                        if( null != value )
                        {
                           // Replies are allowed only when this operator's ID is in the chat's
                           // participant list.
                           bool bEnable = value.ParticipatingOperatorsIDs.Contains( m_nOperatorID );
                           Hashtable htStyles = SmartStyles.Styles();
                           // Redraws the whole transcript from the chat's segments before the
                           // spooled segments are emptied.
                           LoadPreviousChat( htStyles, value.Segments );
                           value.EmptyDespooledSegments();
                           EnableChatControls( bEnable, value.Private );
                           txtChatMessage.Text = value.UnsentText;
                           // Clears the keystroke time so that typing in the previous chat does
                           // not count as typing in this one.
                           m_dtLastKeystroke = DateTime.MinValue;
                           LoadSurveys();
                           // Subscribes only after the transcript and surveys are loaded, so the
                           // handlers always find a fully drawn view.
                           m_Chat.TypingStatusChanged += new GuiChat.TypingStatusChangedEventHandler( OnTypingStatusChanged );
                           m_Chat.SurveyChanged += new GuiChat.SurveyChangedEventHandler( OnSurveyChanged );
                        }
                        else
                        {
                           ClearChat();
                           txtChatMessage.Text = "";
                           EnableChatControls( false, false );
                        }
                     }
                  }		// Unlock message text box
               }		// Unlock Private check box
            }
            finally
            {
               if( null != oChatLock )
                  System.Threading.Monitor.Exit( oChatLock );
            }
         }
      }

      #endregion

      /// <summary>
      /// Empties the survey or history browser and sets the flag again, so the next AddToIMHistory
      /// also starts from a cleared page.
      /// </summary>
      public void ClearSurveyOrHistoryWnd()
      {
         lock( m_SurveyOrIMHistory )
         {
            ClearBrowserWin( m_SurveyOrIMHistory, SmartStyles.Styles() );
            m_bFirstIMHistory = true;
         }
      }         

      public void InitForIM()
      {
         lock(m_ChatDisplay)
         {
            ClearBrowserWin( m_ChatDisplay, SmartStyles.Styles() );
         }
      }

      public void InitForIMHistory()
      {
         lock( m_SurveyOrIMHistory )
         {
            ClearBrowserWin( m_SurveyOrIMHistory, SmartStyles.Styles() );
         }
      }

      /// <summary>
      /// Puts canned text at the caret of the reply box, replacing any selection. It does nothing
      /// while the box is disabled or while the chat tab is not the one shown.
      /// </summary>
      public void InsertCannedResponse(string sText)
      {
         lock( m_TabPages )
         {
            lock( m_tpChatText )
            {
               lock (txtChatMessage)
               {
                  if( (false == txtChatMessage.Enabled) || ( m_TabPages.SelectedTab != m_tpChatText ) )
                     return;

                  // A hidden helper box copies the text to the clipboard so that Paste can insert
                  // it at the caret. The clipboard keeps this text afterwards.
                  TextBox tb = new TextBox();
                  tb.Visible = false;
                  tb.Text = sText;
                  tb.SelectAll();
                  tb.Copy();				// Put it in the clipboard
                  txtChatMessage.Paste();	// Paste it in a textbox
                  txtChatMessage.Focus();	// Set the focus so the operator can see what's there
               }		// Unlock message text box
            }		// Unlock Chat text tab
         }		// Unlock tabpages
      }

      //
      //   This function tells the gui to display or hide whether an operator is typing or not
      //
      public void AnOperatorIsTyping(bool bTyping)
      {
         lock( m_lblOperatorTyping )
         {
            m_lblOperatorTyping.Text = ( bTyping ? "Operator is typing" : "" );
         }
      }

      //
      //   This function tells the gui to display or hide whether the visitor is typing or not
      //
      public void VisitorIsTyping(bool bTyping)
      {
         lock( m_lblVisitorTyping )
         {
            m_lblVisitorTyping.Text = ( bTyping ? "Visitor is typing" : "" );
         }
      }

      /// <summary>
      /// Re-reads the participant list, for example after this operator joins, and enables or
      /// disables replying to match.
      /// </summary>
      public void EnableOperatorInChat()
      {
         if( null == m_Chat )
            return;

         bool enable;
         lock(m_Chat)
         {
            enable = m_Chat.ParticipatingOperatorsIDs.Contains( m_nOperatorID );
            EnableChatControls( enable, m_Chat.Private );
         }
      }

      /// <summary>
      /// Joins the HtmlText of all segments into one block and appends it below the current
      /// transcript without clearing anything first.
      /// </summary>
      public void WriteSegmentsToChat(ArrayList arSegs)
      {
         lock(m_ChatDisplay)
         {
            string sText = "";
            foreach( ChatSegment oSeg in arSegs)
               sText += oSeg.HtmlText;

            WriteChatSegmentToWin( m_ChatDisplay, sText, ScrollType.ScrollToBottomOfSeg);
         }
      }

      /// <summary>
      /// The first IM write empties the display once; later writes only append.
      /// </summary>
      public void WriteIMTextToChatWnd(string sText, bool bReApplyStyle)
      {
         lock( m_ChatDisplay )
         {
            if( true == m_bFirstIM )
            {
               InitForIM();
               m_bFirstIM = false;
            }
            WriteChatSegmentToWin( m_ChatDisplay, sText, ScrollType.ScrollToBottomOfSeg );
         }
      }

      /// <summary>
      /// Works like WriteIMTextToChatWnd, but on the history browser, using its own first-write
      /// flag.
      /// </summary>
      public void AddToIMHistory(string s)
      {
         lock(m_SurveyOrIMHistory)
         {
            if( true == m_bFirstIMHistory )
            {
               InitForIMHistory();
               m_bFirstIMHistory = false;
            }
            WriteChatSegmentToWin( m_SurveyOrIMHistory, s, ScrollType.ScrollToBottomOfSeg );
         }
      }

      //
      //   It is important to keep the text box focused.  That way, when the user clicks a tab,
      // the gui controls which tab gets the focus.
      //
      public void SetChatFocus()
      {
         // Keeping focus in the reply box lets keystrokes and Enter reach the typing and send
         // handlers.
         if( false == txtChatMessage.Focused )
            txtChatMessage.Focus();
      }

      #region private functions

      //
      //   This function is called by LoadSurveys() to show the chat surveys.
      //
      private void LoadSurveyDisplayHTML(string sHTML)
      {
         // Replaces the whole survey browser content with the given HTML, wrapped in one Div. The
         // document returned by ClearBrowserWin is used directly, so the browser must already hold
         // a document.
         lock( m_SurveyOrIMHistory )
         {
            IHTMLDocument2		directDoc = ClearBrowserWin( m_SurveyOrIMHistory, SmartStyles.Styles() );
            IHTMLElement		div       = directDoc.createElement( "Div" );

            div.innerHTML = sHTML;

            IHTMLElement2 body2 = (IHTMLElement2) directDoc.body;
            body2.insertAdjacentElement( "BeforeEnd", div );
         }
      }

      private void InitImages()
      {
         this.m_img16x16.ColorDepth = ColorDepth.Depth8Bit;
         this.m_img16x16.ImageSize = new Size(16,16);
			this.m_img16x16.TransparentColor = Color.Transparent;
			Assembly assem = this.GetType().Assembly;

         // The order of these Add calls fixes the indexes; it must match the IMG_ constants used
         // by InitTabPages.
         this.m_img16x16.Images.Add(Resources.GetImageFromResource( "text.gif", assem ));	// 0
			this.m_img16x16.Images.Add(Resources.GetImageFromResource( "im_conversation.gif", assem ));	// 1
			this.m_img16x16.Images.Add(Resources.GetImageFromResource( "im_history.gif", assem ));	// 2
			this.m_img16x16.Images.Add(Resources.GetImageFromResource( "chat_survey.gif", assem ));	// 3
      }


      private const int IMG_TEXT = 0;
      private const int IMG_IM_CONVERSATION = 1;
      private const int IMG_IM_HISTORY = 2;
      private const int IMG_CHAT_SURVEY = 3;

      /// <summary>
      /// Chooses the tab icons by mode: the conversation and history icons for IM, the text and
      /// survey icons for chat.
      /// </summary>
      private void InitTabPages()
      {
         this.m_TabPages.ImageList = m_img16x16;
         m_tpChatText.ImageIndex = m_bUsingForIM ? IMG_IM_CONVERSATION : IMG_TEXT;
         m_tpSurveysOrIMHistory.ImageIndex = m_bUsingForIM ? IMG_IM_HISTORY : IMG_CHAT_SURVEY;
      }

      private void InitBrowsers()
      {
         // Selects the survey tab and then the chat tab, so both pages have been shown once and
         // the chat tab is left in front.
         m_TabPages.SelectedTab = m_tpSurveysOrIMHistory;
         m_TabPages.SelectedTab = m_tpChatText;

         object oFlags = null;
         // Loading about:blank gives each browser an empty HTML document for the later writes to
         // work on.
         m_SurveyOrIMHistory.Navigate( "about:blank", ref oFlags, ref oFlags, ref oFlags, ref oFlags );
         m_ChatDisplay.Navigate( "about:blank", ref oFlags, ref oFlags, ref oFlags, ref oFlags );
      }

      private void InitTimer()
      {
         // With AutoReset off, each Start gives exactly one Elapsed call. TimerProc calls Start at
         // its end, so runs never overlap and come about every half second.
         m_Timer.Interval = 500.0;
         m_Timer.AutoReset = false;

         m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerProc);
         m_Timer.Enabled = true;		// Must enable timer after it's been added to the timer list
      }

      // This function occurs when the timer goes off.  It determines if
      // the operator is typing or not.
      private void TimerProc(object sender, System.Timers.ElapsedEventArgs e)
      {
         if( null != m_Chat && txtChatMessage.Enabled )
         {
            try
            {
               lock( m_Chat )
               {
                  // Elapsed time since the last keystroke. With MinValue, whose tick count is
                  // zero, the gap equals the current tick count, which is far beyond the
                  // five-second limit.
                  TimeSpan tsSinceLastKeystroke = new TimeSpan( DateTime.UtcNow.Ticks - m_dtLastKeystroke.Ticks );

                  bool bNewTypingStatus = ( tsSinceLastKeystroke <= m_tsKeystrokeTimeout );

                  // If the new status is different then send a typing status to everyone in the chat
                  if( false == m_bUsingForIM && bNewTypingStatus != m_Chat.ThisOperatorIsTyping )	 
                  {
                     m_Chat.ThisOperatorIsTyping = bNewTypingStatus;
                     OnTypingStatus( new TypingStatusEventArgs( m_Chat.ChatID,  bNewTypingStatus ) );
                  }
               }	// Unlock chat
            }
            catch(Exception ex)
            {
               Trace.WriteLine(ex.ToString());
            }
         }

         // Restarts the one-shot timer after every run, including runs that caught an exception
         // inside the try.
         m_Timer.Start();
      }

      // This function enables all the chat controls.
      private void EnableChatControls(bool bEnable, bool bPrivate)
      {
         lock( m_btnPushURL )
         {
            lock(m_btnSend)
            {
               lock( m_btnSpellCheck )
               {
                  lock( m_chkPrivate )
                  {
                     lock(txtChatMessage)
                     {
                        this.txtChatMessage.Enabled = bEnable;
                        this.m_btnSend.Enabled = bEnable;
                        this.m_btnSpellCheck.Enabled = bEnable;
                        this.m_btnPushURL.Enabled = bEnable;

                        bool bOpTyping = false;
                        bool bVisTyping = false;
                        if( null != m_Chat )
                        {
                           bOpTyping = m_Chat.AnOperatorIsTyping;
                           bVisTyping = m_Chat.VisitorIsTyping;
                        }
                        this.AnOperatorIsTyping( bOpTyping );
                        this.VisitorIsTyping( bVisTyping );

                        this.m_chkPrivate.Enabled = bEnable;
                        // Changing Checked raises CheckStateChanged, which runs SetPrivateMode and
                        // recolours the reply box to match the private flag.
                        this.m_chkPrivate.Checked = bPrivate;
                     }		// Unlock message text box
                  }		// Unlock Private check box
               }
            }		// Unlock send button
         }	// Unlock push URL button
      }

      /// <summary>
      /// Shows the pre-chat and post-chat surveys, each followed by a rule. When both are empty the
      /// browser is left as it is.
      /// </summary>
      private void LoadSurveys()
      {
         if( null == m_Chat )
            return;

         string sPreChat;
         string sPostChat;
         lock( m_Chat )
         {
            string sPreSurvey = m_Chat.PreChatSurvey;
            string sPostSurvey = m_Chat.PostChatSurvey;
            // An empty survey stays empty; a survey of "abc" becomes "abc<HR>", seven characters
            // long.
            sPreChat = sPreSurvey + ( 0 == sPreSurvey.Length ? "" : "<HR>" );
            sPostChat = sPostSurvey + ( 0 == sPostSurvey.Length ? "" : "<HR>" );
         }	// Unlock chat

         string sHTML = "";
         // The four-character <HR> only ever follows a non-empty survey, so this length test
         // passes exactly when the survey has text.
         if( sPreChat.Length > 4 )
            sHTML += sPreChat;
         if( sPostChat.Length > 4 )
            sHTML += sPostChat;

         if( sHTML.Length > 0 )
            LoadSurveyDisplayHTML( sHTML );
      }

      /// <summary>
      /// Raised by the chat when typing changes; only the visitor label is refreshed here.
      /// </summary>
      private void OnTypingStatusChanged(object sender, System.EventArgs e)
      {
         if( null == m_Chat )
            return;

         lock( m_Chat )
         {
            VisitorIsTyping( m_Chat.VisitorIsTyping );
         }
      }

      private void OnSurveyChanged(object sender, System.EventArgs e)
      {
         LoadSurveys();
      }

      /// <summary>
      /// Empties the reply box and both browsers, and disables replying. The Chat setter uses this
      /// when it is given null.
      /// </summary>
      private void ClearChat()
      {
         lock( m_ChatDisplay )
         {
            lock( m_SurveyOrIMHistory )
            {
               lock( txtChatMessage )
               {
                  txtChatMessage.Text = "";
                  ClearBrowserWin( m_ChatDisplay, SmartStyles.Styles() );
                  ClearBrowserWin( m_SurveyOrIMHistory, SmartStyles.Styles() );
                  EnableChatControls( false, false );
               }
            }
         }
      }

      /// <summary>
      /// Empties the transcript and draws every segment again as one block, scrolled to the end.
      /// Any exception is written to the trace and not rethrown.
      /// </summary>
      private void LoadPreviousChat(Hashtable htStyle, ArrayList arSegs)
      {
         try
         {
            lock( m_ChatDisplay )
            {
               ClearBrowserWin( m_ChatDisplay, SmartStyles.Styles() );

               string sText = "";
               foreach( ChatSegment oSeg in arSegs )
                  sText += oSeg.HtmlText;

               WriteChatSegmentToWin( m_ChatDisplay, sText, ScrollType.ScrollToBottomOfSeg );
            }
         }
         catch(Exception ex)
         {
            Trace.WriteLine("GUIChatControl.LoadPreviousChat() - " + ex.ToString());
         }
      }

      //
      // Empties the document of a browser and reapplies the styles.
      //
      private IHTMLDocument2 ClearBrowserWin( AxSHDocVw.AxWebBrowser browser, Hashtable htStyle )
      {
         // Opening with "replace" and closing at once leaves the document empty, and the styles
         // are then put back. When the browser has no document, nothing is cleared and null is
         // returned.
         IHTMLDocument2 doc = (IHTMLDocument2) browser.Document;
         if( null != doc )
         {
            doc.open( "text/html", "replace", null, null );
            doc.close();
         }

         SetChatStyle( browser, htStyle );
         return doc;
      }

      //
      // Appends html text to the end of a browser's document and scrolls as requested.
      //
      private void WriteChatSegmentToWin( AxSHDocVw.AxWebBrowser browser, string sText, ScrollType scroll )
      {
         if( null == browser )
            return;

         // Appends the HTML as one new Div at the end of the body. The browser must already hold a
         // document.
         IHTMLDocument2 doc = (IHTMLDocument2) browser.Document;
         IHTMLElement div = doc.createElement( "Div" );
         div.innerHTML = sText;

         IHTMLElement2 body2 = (IHTMLElement2) doc.body;
         body2.insertAdjacentElement( "BeforeEnd", div );

         if( ScrollType.ScrollToTopOfSeg == scroll )
            div.scrollIntoView( true );
         else if( ScrollType.ScrollToBottomOfSeg == scroll )
         {
            // An empty End element placed after the new Div and scrolled into view brings the view
            // to the very end of what was just added. Each call leaves one more such element in
            // the page.
            IHTMLElement end = doc.createElement( "End" );
            body2.insertAdjacentElement( "BeforeEnd", end );
            end.scrollIntoView( true );
         }
      }

      /// <summary>
      /// Forwards every change of the private box, from the user or from EnableChatControls, to
      /// SetPrivateMode.
      /// </summary>
      private void chkPrivate_CheckStateChanged(object sender, System.EventArgs e)
      {
         lock( m_chkPrivate )
         {
            SetPrivateMode( CheckState.Checked == m_chkPrivate.CheckState );
         }
      }
		
      // This function handles changes to the Private check box changes
      private void SetPrivateMode(bool bPrivate)
      {
         // Stores the private flag on the chat and shows private mode as inverted colours in the
         // reply box. With no chat assigned, nothing changes.
         if( null == m_Chat )
            return;

         lock(m_btnSend)
         {
            lock(m_chkPrivate)
            {
               lock(m_Chat)
               {
                  m_Chat.Private = bPrivate;

                  txtChatMessage.BackColor = (bPrivate ? SystemColors.WindowText : SystemColors.Window);
                  txtChatMessage.ForeColor = (bPrivate ? SystemColors.Window : SystemColors.WindowText);

                  // This sets the box to the value it already holds here.
                  m_chkPrivate.Checked = bPrivate;
               }		// Unlock chat
            }		// Unlock Private Checkbox
         }		// Unlock Send button
      }

      #endregion Private Functions

      private void txtChatMessage_Leave(object sender, System.EventArgs e)
      {
      }

      private void m_ChatBrowser_Enter(object sender, System.EventArgs e)
      {
      }

      private void m_ChatBrowser_Leave(object sender, System.EventArgs e)
      {
      }

      private void m_ChatBrowser_GotFocus(object sender, System.EventArgs e)
      {
      }

      private void txtChatMessage_Enter(object sender, System.EventArgs e)
      {
         lock(m_SpellCheck)
         {
            lock(txtChatMessage)
            {
               // Turns on as-you-type spell checking each time the reply box is entered.
               m_SpellCheck.CheckTyping(this.txtChatMessage, C1.Win.C1Spell.TypingErrorActionEnum.Vista); //Check typing errors
            }
         }
      }

      private void txtChatMessage_GotFocus(object sender, System.EventArgs e)
      {
      }
      
      #region ChatNavigate
      
      //
      // Navigates the chat window to a webpage.
      //
      private void ChatNavigate( string sURL )
      {
         lock( m_ChatDisplay )
         {
            object oNULL = null;
            m_ChatDisplay.Navigate( sURL, ref oNULL, ref oNULL, ref oNULL, ref oNULL );
         }
      }
      #endregion

      #region btnSend_Click

      /// <summary>
      /// SendOutChatText errors are written to the trace so that a failed send does not escape the
      /// button handler.
      /// </summary>
      private void btnSend_Click(object sender, System.EventArgs e)
      {
         try
         {
            SendOutChatText();
         }
         catch(Exception ex)
         {
            Trace.WriteLine(ex.ToString());
         }
      }

      /// <summary>
      /// Strips leading and trailing line breaks and keeps the inner ones. For example,
      /// "\r\nHi\r\nthere\r\n" becomes "Hi\r\nthere". No HTML escaping happens here.
      /// </summary>
      private string ConvertTextToHTML( string sText )
      {
         string s = sText;

         while(s.StartsWith("\r\n"))
            s = s.Remove(0, 2);

         while(s.StartsWith("\r"))
            s = s.Remove(0, 1);

         while(s.StartsWith("\n"))
            s = s.Remove(0, 1);

         while(s.EndsWith("\r\n"))
            s = s.Remove(s.Length-2, 2);

         while(s.EndsWith("\r"))
            s = s.Remove(s.Length-1, 1);

         while(s.EndsWith("\n"))
            s = s.Remove(s.Length-1, 1);

         return s;
      }

      /// <summary>
      /// Sends the reply box text as an IM or chat event, then clears the box. When the box is
      /// empty nothing is sent, but the keystroke time is still reset.
      /// </summary>
      private void SendOutChatText()
      {
         lock(txtChatMessage)
         {
            if (txtChatMessage.Text.Length > 0)
            {
               //
               //   Do spell check if desired
               //
               if( true == m_bUsingForIM && true == m_Options.SpellCheckIM || 
                   false == m_bUsingForIM && true == m_Options.SpellCheckChat)
               {
                  lock(m_SpellCheck)
                  {
                     // The spelling check runs on the box before its text is read, so any
                     // corrections are in what gets sent.
                     m_SpellCheck.CheckControl(this.txtChatMessage);
                  }
               }

               //
               //   Raise event for sending text
               //
               string sText = ConvertTextToHTML(this.txtChatMessage.Text);
               if( true == m_bUsingForIM )
                  OnSendingIM( new IMEventArgs(sText) );
               else 
               {
                  lock(m_Chat)
                  {
                     lock(m_chkPrivate)
                     {						
                        // A chat message carries the state of the private box at send time
                        // together with the chat's identifiers. Chat mode needs m_Chat to be
                        // assigned here.
                        OnSendingText( new ChatEventArgs(m_Chat.ThisOperatorName, sText, m_chkPrivate.Checked, m_Chat.ChatID, m_Chat.ChatName) );

                        // The flag is cleared as soon as the message goes out.
                        if( m_Chat.ThisOperatorIsTyping )
                           m_Chat.ThisOperatorIsTyping = false;		// Force operator not is typing
                     }
                  }
               }

               this.txtChatMessage.Text = "";		// Reset chat text box
               this.SetChatFocus();				//  Set focus for the next response
            }
            // Makes the next timer tick read the operator as not typing.
            m_dtLastKeystroke = DateTime.MinValue;
            
         }
      }

    #endregion

      #region InitChatControlDocument

      //
      // This function navigates the chat window to a blank page.
      //
      private void InitChatControlDocument()
      {
         // Both constructors call this so that the chat browser has a document before the Load
         // handler runs.
         ChatNavigate("about:blank");
      }
      #endregion

      private void txtChatMessage_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
      {
         try
         {
            // Enter sends the reply, and Handled keeps the newline out of the box, so Shift+Enter
            // cannot start a new line either. Every other key only stamps the keystroke time that
            // TimerProc reads.
            if('\x0d' == e.KeyChar)
            {
               e.Handled = true;
               SendOutChatText();
            }
            else
               m_dtLastKeystroke = DateTime.UtcNow;
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex.ToString());
         }
      }

      /// <summary>
      /// Reuses the document's first style sheet, or creates one when there is none, and replaces
      /// all its rules with the given selector-to-style pairs.
      /// </summary>
      private void SetChatStyle( AxSHDocVw.AxWebBrowser browser, Hashtable htStyles )
      {
         if( null == browser )
            return;

         IHTMLDocument2 doc = (IHTMLDocument2) browser.Document;
         if( null == doc )
            return;

         IHTMLStyleSheet oStyle;

         if( 0 == doc.styleSheets.length )
            oStyle = doc.createStyleSheet("style.css", 0);
         else
         {
            Object oZero = 0;
            oStyle = (IHTMLStyleSheet) doc.styleSheets.item(ref oZero);
            // Removes the rule at index 0 until none are left, so that the old styles do not mix
            // with the new ones.
            while(0 < oStyle.rules.length)
               oStyle.removeRule(0);
         }

         //
         // Create the style sheet
         //
         foreach(DictionaryEntry oEntry in htStyles) 
            oStyle.addRule( oEntry.Key as string, oEntry.Value as string, -1 );

      }
      

      /// <summary>
      /// Keeps the browser in front of the button panel that shares this tab page.
      /// </summary>
      private void m_tpDetails_Click(object sender, System.EventArgs e)
      {
         lock( m_SurveyOrIMHistory )
         {
            m_SurveyOrIMHistory.BringToFront();
         }
      }

      private void m_tpDetails_Enter(object sender, System.EventArgs e)
      {
         lock( m_SurveyOrIMHistory )
         {
            m_SurveyOrIMHistory.BringToFront();
         }
      }



		/// <summary>
		/// Configures the spelling checker, then sets up the icons, tab pages and browsers, in that
		/// order, because InitTabPages needs the image list that InitImages fills.
		/// </summary>
		private void GuiChatControl_Load(object sender, System.EventArgs e)
		{
			m_SpellCheck.AddBtnVisible = true;
			m_SpellCheck.BadWordDialog = C1.Win.C1Spell.BadWordDialogEnum.Vista;
			m_SpellCheck.CancelSpelling = false;
			m_SpellCheck.CheckWord = "";
			m_SpellCheck.CommonWordCache = C1.Win.C1Spell.CommonWordCacheEnum.All;
			m_SpellCheck.CustomDictFiles = null;
			m_SpellCheck.DialogChangedWord = "";
			m_SpellCheck.DialogProp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			m_SpellCheck.DialogProp.Location = new System.Drawing.Point(0, 0);
			m_SpellCheck.DialogProp.Title = "Spelling Check";
			m_SpellCheck.DisplayDefaultOption = true;
			m_SpellCheck.ForceWordToCustomDict = false;
			m_SpellCheck.HasSuggestions = true;
			m_SpellCheck.HelpBtnVisible = false;
			m_SpellCheck.IgnoreAllWord = true;
			m_SpellCheck.IgnoreInMixedCase = false;
			m_SpellCheck.IgnoreInUpperCase = false;
			m_SpellCheck.IgnoreWithNumbers = false;
			m_SpellCheck.IntegerTag = 0;
			m_SpellCheck.IsOptionSettingFixed = true;
			m_SpellCheck.MainDictFile = "";
			m_SpellCheck.MaxMenuSuggests = 5;
			m_SpellCheck.OptionBtnCaption = "";
			m_SpellCheck.SelLength = 0;
			m_SpellCheck.SelStart = 0;
			m_SpellCheck.StartPosition = 0;
			m_SpellCheck.Tag = "";
			m_SpellCheck.TypingErrorAction = C1.Win.C1Spell.TypingErrorActionEnum.Vista;
			m_SpellCheck.UnderlineColor = System.Drawing.Color.Red;
			m_SpellCheck.UnderlineStyle = C1.Win.C1Spell.UnderlineStyleEnum.Vista;
			m_SpellCheck.UseFileNameInComb = false;
			m_SpellCheck.UseUIStrings = false;
			m_SpellCheck.WhichCustomDict = ((short)(1));

			try
			{
				m_SpellCheck.CheckControl( this.txtChatMessage );
			}
			catch{}

			// The dictionary path is taken from the working directory at load time, not from where
			// the assembly sits.
			string path = System.Environment.CurrentDirectory + "\\SpellCheck.dct";
			m_SpellCheck.MainDictFile = path;
			m_SpellCheck.CustomDictFiles = new string[]{path};

         InitImages();
         InitTabPages();
         InitBrowsers();

         if( m_bUsingForIM )
            txtChatMessage.Focus();
		}

		/// <summary>
		/// Runs a full spelling check on the reply box when the button is clicked.
		/// </summary>
		private void btnSpellCheck_Click(object sender, System.EventArgs e)
		{
         lock(m_SpellCheck)
         {
            lock(txtChatMessage)
            {
               m_SpellCheck.CheckControl(this.txtChatMessage);
            }
         }
		}

      /// <summary>
      /// Lets the operator pick or type a URL and raises PushURL with it. A URL that is not yet
      /// among the operator's canned responses can be named and saved for next time.
      /// </summary>
      private void m_btnPushURL_Click(object sender, System.EventArgs e)
      {
         if( null == m_Chat || null == m_CannedResponses )
            return;

         lock(m_CannedResponses)
         {
            lock( m_Chat )
            {
               try
               {
                  ArrayList urls = new ArrayList();
                  // Only canned responses flagged as URLs are offered in the dialog.
                  foreach( CannedResponse cr in m_CannedResponses.OperatorResponsesAll )
                  {
                     if( cr.IsURL )
                        urls.Add( cr.ResponseText );
                  }
			
                  PushURLDlg dlg = new PushURLDlg( urls );

                  DialogResult result = dlg.ShowDialog();
                  // The dialog must end with OK and a non-empty target URL; otherwise only a trace
                  // line is written.
                  if( DialogResult.OK == result && dlg.TargetURL.Length > 0)
                  {
                     if( false == m_CannedResponses.ContainsOperatorResponse( dlg.TargetURL ) )
                     {
                        // Get the name of the URL
                        NameCannedResponse namer = new NameCannedResponse( dlg.TargetURL );

                        if( DialogResult.OK == namer.ShowDialog() )
                        {
                           // Save the resp& url
                           CannedResponse crUrl = new CannedResponse(-1, true, namer.ResponseName, dlg.TargetURL, false);
                           crUrl.IsURL = true;
                           m_CannedResponses.AddOperatorCannedResponse( crUrl );
                        }
                     }
                     Trace.WriteLine(string.Format("ChatCtrl - {0}  {1}", dlg.Push? "Push URL:  " : "Sending URL link:  ", dlg.FullURL));
                     // FullURL is sent, not TargetURL. The Push flag from the dialog decides
                     // whether the page is pushed or only sent as a link.
                     OnPushURL( new PushURLEventArgs(m_Chat.ChatID, m_Chat.ChatName, m_Chat.SessionGuid, m_Chat.SiteID, dlg.FullURL,  dlg.Push));
                  }
                  else
                     Trace.WriteLine(string.Format("ChatCtrl - Push URL did not go through. DialogResult = {0},  URL string length = {1}", result.ToString(), dlg.TargetURL.Length.ToString()));

               }
               catch(System.Exception ex)
               {
                  Trace.WriteLine(ex.ToString());
               }
            }
         }
      }

      /// <summary>
      /// The host fills the history, for instance through AddToIMHistory.
      /// </summary>
      private void m_btnGetIMHistory_Click(object sender, System.EventArgs e)
      {
         OnGetIMHistory();
      }
	}
}
