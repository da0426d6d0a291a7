#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Admin.V1 {

  public static partial class AdminReflection {

    #region Descriptor
    /// <summary>
    /// Run-time schema lookups and decoding of the admin messages and calls start from this
    /// descriptor.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Static, so every caller in the process shares this one instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;
    #endregion

  }
  #region Messages
  #endregion

}

#endregion Designer generated code
