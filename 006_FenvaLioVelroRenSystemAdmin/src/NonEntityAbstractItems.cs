/*
 * Defines enums for name format checks, change actions and their targets, permission levels and
 * fixed tree node indices.
 */
using System;

namespace FenvaLio.VelroRen.SystemAdmin
{
    public enum NameFormatType
    {
        Valid,
        /// <summary>
        /// Ok and IsValid share Valid's value 0, so all three compare equal.
        /// </summary>
        Ok = Valid,
        IsValid = Valid,
        ContainsLeadingWhiteSpace,
        ContainsTrailingWhiteSpace,
        ContainsConsecutiveWhiteSpace
    }

    public enum Action
    {
        Add = 0,
        Modify = 1,
        Delete = 2
    }

    public enum ActionTarget
    {
        SysAdmin = 0,
        Account = 1,
        Site = 2,
        Queue = 3,
        Operator = 4,
        OperatorSitePermissions = 5,
        OperatorQueuePermissions = 6,
        GenerateWebsiteTag = 7
    }

    public enum Permissions
    {
        // We can not use Null because the index of SelectedItem from ComboBox could be -1
        Null = 0,
        Operator,
        SiteAdmin,
        AccountAdmin,
        SystemAdmin
    }

    public enum TreeViewNodes
    {
        TreeRoot = 0,
        /// <summary>
        /// TreeRoot, Queue and CannedResponsesIndex all equal 0, so these names cannot be told
        /// apart by value.
        /// </summary>
        Queue = 0,
        CannedResponsesIndex = 0,
        OperatorNodeIndex = 1,
        SiteNodeIndex = 2
    }
}
