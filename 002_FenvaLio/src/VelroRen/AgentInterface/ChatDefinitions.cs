namespace FenvaLio.VelroRen.AgentInterface
{
    #region Chat Common Framework

    /// <summary>
    /// The explicit numbers are what an int cast yields, so renumbering changes every stored or
    /// sent value.
    /// </summary>
    public enum ChatClientCommand 
	{NOOP=10, OperatorSegmentPending=20, NOOPOperatorIsTyping=30};

    #endregion

    #region Queue Common Framework

    /// <summary>
	/// The ClientCommand enumeration is used to describe the possible commands
	/// that could be sent by the VelroRen server in a response containing
	/// client commands.
	/// </summary>
	public enum ClientCommand  {NOOP=10,
		OperatorInviteChat=20, 
		OperatorForceChat=30, 
		OperatorAcceptedChat=40
	};

	#endregion
}
