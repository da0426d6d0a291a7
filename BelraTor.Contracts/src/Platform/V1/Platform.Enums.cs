/*
 * Declares the protobuf enums for the platform contract: company kind and status, operator role
 * and lifecycle action. The numbers go on the wire, and OriginalName supplies the proto names for
 * JSON.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Platform.V1 {

#region Enums
public enum CompanyKind {
  /// <summary>
  /// Each enum here reserves zero for Unspecified, so an unset field is never read as a real kind,
  /// status, role or action.
  /// </summary>
  [pbr::OriginalName("COMPANY_KIND_UNSPECIFIED")] Unspecified = 0,
  [pbr::OriginalName("COMPANY_KIND_MAIN")] Main = 1,
  [pbr::OriginalName("COMPANY_KIND_DISTRIBUTOR")] Distributor = 2,
  [pbr::OriginalName("COMPANY_KIND_WHITE_LABEL")] WhiteLabel = 3,
}

public enum CompanyStatus {
  /// <summary>
  /// Requested through Terminated are numbered 1 to 6 in the order they are declared.
  /// </summary>
  [pbr::OriginalName("COMPANY_STATUS_UNSPECIFIED")] Unspecified = 0,
  [pbr::OriginalName("COMPANY_STATUS_REQUESTED")] Requested = 1,
  [pbr::OriginalName("COMPANY_STATUS_PROVISIONING")] Provisioning = 2,
  [pbr::OriginalName("COMPANY_STATUS_TRIAL")] Trial = 3,
  [pbr::OriginalName("COMPANY_STATUS_ACTIVE")] Active = 4,
  [pbr::OriginalName("COMPANY_STATUS_SUSPENDED")] Suspended = 5,
  [pbr::OriginalName("COMPANY_STATUS_TERMINATED")] Terminated = 6,
}

public enum OperatorRole {
  /// <summary>
  /// The numbers 0 to 2 match Admin.V1.Role. At 3 and 4 this enum has Operator and Owner, where the
  /// admin enum has Dealer and Admin.
  /// </summary>
  [pbr::OriginalName("OPERATOR_ROLE_UNSPECIFIED")] Unspecified = 0,
  [pbr::OriginalName("OPERATOR_ROLE_PUBLIC")] Public = 1,
  [pbr::OriginalName("OPERATOR_ROLE_VIEWER")] Viewer = 2,
  [pbr::OriginalName("OPERATOR_ROLE_OPERATOR")] Operator = 3,
  [pbr::OriginalName("OPERATOR_ROLE_OWNER")] Owner = 4,
}

public enum LifecycleAction {
  /// <summary>
  /// Activate through Terminate are numbered 1 to 4 in declaration order.
  /// </summary>
  [pbr::OriginalName("LIFECYCLE_ACTION_UNSPECIFIED")] Unspecified = 0,
  [pbr::OriginalName("LIFECYCLE_ACTION_ACTIVATE")] Activate = 1,
  [pbr::OriginalName("LIFECYCLE_ACTION_SUSPEND")] Suspend = 2,
  [pbr::OriginalName("LIFECYCLE_ACTION_REACTIVATE")] Reactivate = 3,
  [pbr::OriginalName("LIFECYCLE_ACTION_TERMINATE")] Terminate = 4,
}
#endregion

}

#endregion Designer generated code
