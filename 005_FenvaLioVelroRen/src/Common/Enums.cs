using System;

namespace FenvaLio.VelroRen
{
	/// <summary>
	/// What a chat or IM segment does. The value crosses SOAP, remoting and the database
	/// (@ChatActionID) as an int. The parts name some actions differently; those names are
	/// aliases of one value.
	/// </summary>
	public enum SegmentAction
	{
		None = 0,
		// An operator accepts a waiting chat
		Accept = 1, Welcome = Accept, AddNewInvoker = Accept,
		// The target of a transfer accepts it
		Accepted = 2, XfrAccept = Accepted, TransferAccept = Accepted, TransferAccepted = Accepted,
		WasAccepted = 3,
		// An operator joins (or coaches, when private) a running chat
		Join = 4, JoinChat = Join, JOINCHAT = Join, OperatorJoined = Join, AddNewOperator = Join,
		Leave = 5, OperatorLeft = Leave, RemoveOperator = Leave,
		// A chat line
		Message = 6, SimpleChat = Message,
		Transfer = 7, TransferChat = Transfer, TransferRequest = Transfer, XfrReqSent = Transfer,
		EndChat = 8, endChat = EndChat, DeleteSession = EndChat,
		// The visitor's request for a chat, carrying the pre-chat survey and the chat style
		ReportPreChatSurveyResults = 9, Visitor = ReportPreChatSurveyResults, SessionRequest = ReportPreChatSurveyResults,
		System = 10,
		GetChatStyle = 11,
		VelroRenDemoMessage = 12,
		WebPage = 13,
		// Instant messages between operators
		IMAccept = 20, enumStartIM = IMAccept, systemIMStarted = IMAccept, BeginOperatorIM = IMAccept,
		IMSegment = 21, enumIMSegment = IMSegment, systemAddIMSegment = IMSegment, OperatorMessage = IMSegment,
		Stop = 22, enumEndIM = Stop, systemEndIMSegment = Stop
	}

	public enum ChatAudio
	{
		None = 0, On = 1, Normal = 2, Alert = 3, Silent = 4
	}

	public enum SegmentFormat
	{
		segmentNormal = 0, Markdown_1 = 1, DeliverToOperator = 2, HTML = 3
	}

	/// <summary>
	/// Kind of survey; the int goes over the wire and into @SurveyType (1 pre, 2 post, 3 offline).
	/// </summary>
	public enum ChatSurveyType
	{
		// No survey (a GUI with no temporary survey)
		ChatQueue = 0,
		PreChat = 1,
		PostChat = 2, Chat = PostChat,
		Offline = 3, LeaveAMessage = Offline, cstPreChatQueueModified = Offline,
		// Temporary (preview) slots of the survey editor
		Monitor = 4,
		PostChatMonitor = 5,
		OfflineMonitor = 6
	}

	/// <summary>
	/// Field type of a survey item (column FieldType); 0 means none.
	/// </summary>
	public enum ChatSurveyFieldType
	{
		None = 0,
		String = 1,
		CheckBox = 2,
		RadioButton = 3,
		CheckBoxItem = 4,
		RadioButtonItem = 5,
		Paragraph = 6,
		DisplayText = 7,
		RichText = 8,
		Number = 9,
		VisitorName = 10,
		VisitorEmailAddress = 11
	}

	public enum ChatState
	{
		Init = 0,
		WaitingForPrechatSurvey,
		WaitingForOfflineSurvey,
		WaitingForOperatorToAccept,
		ReadyForSegments,
		XfrRequestMade,
		WaitingForPostChatSurvey,
		WaitingToPersist
	}

	public enum ChatType
	{
		IM = 0,
		Standard = 1, Visitor = Standard,
		Forced = 2,
		Invited = 3
	}

	/// <summary>
	/// An operator's availability, ordered from least to most available (the GUI sorts by it).
	/// </summary>
	public enum OperatorAvailability
	{
		Offline = 0, OffNetwork = Offline,
		SignedOff = 1,
		OfflineGivenPW = 2,
		Unavailable = 3,
		SelectQueue = 4,
		OutToLunch = 5,
		BackIn5 = 6,
		Away = 7, AWAY_TIMEDOUT = Away,
		Online = 8, AVAILABLE = Online, Available = Online, NotInQueue = Online
	}

	public enum SessionStateType
	{
		Connected = 0, Idle = Connected,
		HasPagesWaiting = 1,
		Disconnected = 2,
		Closing = 3,
		Killed = 5, KillSessionRequested = Killed, Inactive = Killed, Closed = Killed
	}

	public enum ACDType
	{
		NoACD = 0,
		RoundRobin = 1
	}

	/// <summary>
	/// Licence modes. The system administrator program names the demo mode DemoNormal.
	/// Error (0) is the mode of a licence that failed to load; LoadLicense rejects it.
	/// </summary>
	public enum VelroRenLicenseMode
	{
		Error = 0,
		Demo = 1, DemoNormal = Demo,
		HWUnlimited = 2, HWSite = 3, HWOperator = 4,
		LinuxUnlimited = 5, LinuxSite = 6, LinuxOperator = 7,
		WebUnlimited = 8, WebSite = 9, WebOperator = 10,
		Registered = 11, DemoRegistered = 12, RegisteredGracePeriod = 13,
		SuperUser = 14, DemoSuperUser = 15, SuperUserGracePeriod = 16,
		DemoUpgrade = 17, DemoUpgradeGracePeriod = 18, RegisteredUpgradeGracePeriod = 19
	}

	public enum VelroRenEventId
	{
		LicenseStartupInfo = 1300,
		LicenseExpired = 1301,
		DemoModeDaysLeft = 1302,
		LicenseExpiredWarning = 1303,
		GracePeriodExpired = 1304,
		DidNotValidateHardware = 1305,
		HardwareValidated = 1306,
		HardwareValidatedCleared = 1307,
		LicenseVersionNotSupported = 1308,
		LicenseUnknownDateError = 1309
	}
}

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// Answer to the visitor monitor's poll; the int names the image "n.gif" the visitor site returns.
	/// </summary>
	public enum MonitorCommand
	{
		NOOP = 10, mBusyWait = NOOP,
		InviteForChat = 20,
		StopPolling = 50, mNoAction = StopPolling
	}
}
