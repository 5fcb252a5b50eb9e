/*
 * Builds the protobuf file descriptor for hiproContract.proto once per process from embedded
 * serialized bytes, links it to the device contract descriptor it depends on, and exposes it
 * through a static property.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CyveZo.Ratatosk.Communication.ServiceContracts {

  /// <summary>Holder for reflection information generated from hiproContract.proto</summary>
  public static class HiproContractReflection {

    #region Descriptor
    /// <summary>File descriptor for hiproContract.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The runtime runs the static constructor before this getter is first used, so callers never
      // see an unset descriptor.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only by the static constructor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    static HiproContractReflection() {
      // The fragments are joined into one base64 string and decoded to the serialized descriptor;
      // malformed text throws FormatException, which reaches callers as
      // TypeInitializationException.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChRoaXByb19jb250cmFjdC5wcm90bxoVZGV2aWNlX2NvbnRyYWN0LnByb3Rv",
            "MrQEChRIaVByb1NlcnZpY2VQcm90b2NvbBI4CgtTZXRJMkNTcGVlZBITLlNl",
            "dEkyQ1NwZWVkUmVxdWVzdBoULlNldEkyQ1NwZWVkUmVzcG9uc2USIwoEU2Vu",
            "ZBIMLlNlbmRSZXF1ZXN0Gg0uU2VuZFJlc3BvbnNlEiwKB1JlY2VpdmUSDy5S",
            "ZWNlaXZlUmVxdWVzdBoQLlJlY2VpdmVSZXNwb25zZRImCgVDbG9zZRINLkNs",
            "b3NlUmVxdWVzdBoOLkNsb3NlUmVzcG9uc2USIwoET3BlbhIMLk9wZW5SZXF1",
            "ZXN0Gg0uT3BlblJlc3BvbnNlEiwKB0Rpc3Bvc2USDy5EaXNwb3NlUmVxdWVz",
            "dBoQLkRpc3Bvc2VSZXNwb25zZRIpCgZDcmVhdGUSDi5DcmVhdGVSZXF1ZXN0",
            "Gg8uQ3JlYXRlUmVzcG9uc2USIwoETG9jaxIMLkxvY2tSZXF1ZXN0Gg0uTG9j",
            "a1Jlc3BvbnNlEikKBlVubG9jaxIOLlVubG9ja1JlcXVlc3QaDy5VbmxvY2tS",
            "ZXNwb25zZRJFChRSZXF1ZXN0TG9nZ2luZ0V2ZW50cxIULkxvZ2dpbmdFdmVu",
            "dFJlcXVlc3QaFS5Mb2dnaW5nRXZlbnRSZXNwb25zZTABEi0KDEV4ZWN1dGVC",
            "YXRjaBINLkJhdGNoUmVxdWVzdBoOLkJhdGNoUmVzcG9uc2USIwoERWNobxIM",
            "LkVjaG9SZXF1ZXN0Gg0uRWNob1Jlc3BvbnNlQjKqAi9SZVNvdW5kLlJhdGF0",
            "b3NrLkNvbW11bmljYXRpb24uU2VydmljZUNvbnRyYWN0c2IGcHJvdG8z"));
      // Reading DeviceContractReflection.Descriptor first initializes that dependency; the
      // null-filled type info maps no CLR message or enum types for this file.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::CyveZo.Ratatosk.Communication.ServiceContracts.DeviceContractReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, null));
    }
    #endregion

  }
}

#endregion Designer generated code
