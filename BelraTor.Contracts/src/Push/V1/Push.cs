/*
 * Declares the protobuf enums for the push contract: the delivery service and the outcome of one
 * push.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Push.V1 {

#region Enums
public enum PushService {
  /// <summary>
  /// The numbers are the same as in Client.V1.PushPlatform.
  /// </summary>
  [pbr::OriginalName("PUSH_SERVICE_UNSPECIFIED")] Unspecified = 0,
  [pbr::OriginalName("PUSH_SERVICE_APNS")] Apns = 1,
  [pbr::OriginalName("PUSH_SERVICE_FCM")] Fcm = 2,
}

/// <summary>One push delivery's final disposition.</summary>
public enum PushOutcome {
  /// <summary>
  /// An outcome field left unset reads as Unspecified, which is distinct from NotSet at 4.
  /// </summary>
  [pbr::OriginalName("PUSH_OUTCOME_UNSPECIFIED")] Unspecified = 0,
  [pbr::OriginalName("PUSH_OUTCOME_SENT")] Sent = 1,
  [pbr::OriginalName("PUSH_OUTCOME_DEAD")] Dead = 2,
  [pbr::OriginalName("PUSH_OUTCOME_FAILED")] Failed = 3,
  [pbr::OriginalName("PUSH_OUTCOME_NOT_SET")] NotSet = 4,
}
#endregion

}

#endregion Designer generated code
