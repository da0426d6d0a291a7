/*
 * Declares the protobuf enum for the CRM account state. Its wire value is the number, and its JSON
 * name comes from OriginalName.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Crm.V1
{
#region Enums
public enum AccountState
{
    /// <summary>
    /// Active is zero, so an account message with no state set reads as Active.
    /// </summary>
    [pbr::OriginalName("ACCOUNT_STATE_ACTIVE")] Active = 0,
    [pbr::OriginalName("ACCOUNT_STATE_CLOSE_ONLY")] CloseOnly = 1,
    [pbr::OriginalName("ACCOUNT_STATE_DISABLED")] Disabled = 2,
    [pbr::OriginalName("ACCOUNT_STATE_READ_ONLY")] ReadOnly = 3,
    [pbr::OriginalName("ACCOUNT_STATE_CLOSED")] Closed = 4,
}
#endregion
}

#endregion Designer generated code
