/*
 * Builds a protobuf file descriptor once per process from embedded base64 bytes and exposes it
 * through a read-only static property. The static constructor decodes the bytes and links them to
 * the descriptor from DeviceContractReflection, which this one depends on. Passing nulls as type
 * info registers no enums, extensions or nested message types here.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CyveZo.Ratatosk.Communication.ServiceContracts {

  /// <summary>Holder for reflection information generated from hiprogn_contract.proto</summary>
  public static class HiprognContractReflection {

    #region Descriptor
    /// <summary>
    /// Assigned only by the static constructor, which the runtime runs before the first read of
    /// Descriptor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    static HiprognContractReflection() {
      // A malformed string would make FromBase64String throw, surfacing as a
      // TypeInitializationException that leaves this class unusable for the rest of the process.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChZoaXByb2duX2NvbnRyYWN0LnByb3RvGhVkZXZpY2VfY29udHJhY3QucHJv",
            "dG8y9gQKFkhpUHJvR25TZXJ2aWNlUHJvdG9jb2wSOAoLU2V0STJDU3BlZWQS",
            "Ey5TZXRJMkNTcGVlZFJlcXVlc3QaFC5TZXRJMkNTcGVlZFJlc3BvbnNlEiMK",
            "BFNlbmQSDC5TZW5kUmVxdWVzdBoNLlNlbmRSZXNwb25zZRIsCgdSZWNlaXZl",
            "Eg8uUmVjZWl2ZVJlcXVlc3QaEC5SZWNlaXZlUmVzcG9uc2USJgoFQ2xvc2US",
            "DS5DbG9zZVJlcXVlc3QaDi5DbG9zZVJlc3BvbnNlEiMKBE9wZW4SDC5PcGVu",
            "UmVxdWVzdBoNLk9wZW5SZXNwb25zZRIsCgdEaXNwb3NlEg8uRGlzcG9zZVJl",
            "cXVlc3QaEC5EaXNwb3NlUmVzcG9uc2USKQoGQ3JlYXRlEg4uQ3JlYXRlUmVx",
            "dWVzdBoPLkNyZWF0ZVJlc3BvbnNlEiMKBExvY2sSDC5Mb2NrUmVxdWVzdBoN",
            "LkxvY2tSZXNwb25zZRIpCgZVbmxvY2sSDi5VbmxvY2tSZXF1ZXN0Gg8uVW5s",
            "b2NrUmVzcG9uc2USRQoUUmVxdWVzdExvZ2dpbmdFdmVudHMSFC5Mb2dnaW5n",
            "RXZlbnRSZXF1ZXN0GhUuTG9nZ2luZ0V2ZW50UmVzcG9uc2UwARItCgxFeGVj",
            "dXRlQmF0Y2gSDS5CYXRjaFJlcXVlc3QaDi5CYXRjaFJlc3BvbnNlEiMKBEVj",
            "aG8SDC5FY2hvUmVxdWVzdBoNLkVjaG9SZXNwb25zZRI+Cg9HZXRTZXJpYWxO",
            "dW1iZXISFC5TZXJpYWxOdW1iZXJSZXF1ZXN0GhUuU2VyaWFsTnVtYmVyUmVz",
            "cG9uc2VCMqoCL1JlU291bmQuUmF0YXRvc2suQ29tbXVuaWNhdGlvbi5TZXJ2",
            "aWNlQ29udHJhY3RzYgZwcm90bzM="));
      // Reading DeviceContractReflection.Descriptor here runs that class's own static
      // initialization first, so its descriptor is ready when references are resolved.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::CyveZo.Ratatosk.Communication.ServiceContracts.DeviceContractReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, null));
    }
    #endregion

  }
}

#endregion Designer generated code
