using System;

namespace FenvaLio.VelroRen
{
    // *************************************
    //  visitor name: resource/string.txt
    // *************************************
    //
    //      visitor notification messages
    // *************************************

    /// <summary>
    /// Notification Type enumberation
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// A new visitor has visited your web site.
        /// </summary>
        NewVisitor,

        /// <summary>
        /// A new chat request has been initiated.
        /// </summary>
        NewChat,

        /// <summary>
        /// Chat request has been accepted.
        /// </summary>
        ChatSegments,

        /// <summary>
        /// {0} has joined the chat.
        /// </summary>
        OperatorJoinChat,

        /// <summary>
        /// Coach {0} has joined the chat.
        /// </summary>
        CoachJoinChat,

        /// <summary>
        /// The chat has finished.
        /// </summary>
        ChatFinished,

        /// <summary>
        /// The chat has been transferred to you.
        /// </summary>
        AcceptTransfer,

        /// <summary>
        /// {0} has logged in the system and is now ready to chat with visitor.
        /// </summary>
        OperatorLogsIn,

        /// <summary>
        /// Instant message from operator {0}.
        /// </summary>
        OperatorIM,
    }

    /// <summary>
    /// Notification Means enumeration
    /// </summary>
    public enum NotificationMeans
    {
        /// <summary>
        /// Ways an operator can be alerted.
        /// </summary>
        Sound,
        NotifyWnd,
        Flash,
    }
}
