/*
 * Declares three plain enumerations: where a predefined response comes from, which GUI
 * synchronization action applies, and a chat's status in the GUI through insert, accept, transfer
 * and removal steps.
 */
namespace FenvaLio.VelroRen
{
    // *************************************
    //       resource/response.txt
    // *************************************
    //
    //          predefined responses
    // *************************************
    public enum ResponseType
    {
        System,
        Operator,
    }

    public enum SyncAction
    {
        /// <summary>
        /// None is member 0, so it is the default value of any field of this type.
        /// </summary>
        None,
        UserSelectedSitesTV,
        UserSelectedSessionsLV,
        UserSelectedChatsTV,
        ChatEndChatsTV,
        ChatXfrChatsTV,
        SessionEnded
    }

    public enum GuiChatStatus
    {
        None,
        WaitingToInsertNewChat,
        InsertedNewChat,
        MovedAcceptedChat,
        XfrRequestSent,
        XfrAccepted,
        XfrDeclined,
        WaitingToRemoveTransferrer,
        WaitingToRemoveChat,
    }
}
