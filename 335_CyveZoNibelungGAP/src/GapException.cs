/*
 * Exception type for GAP failures. Its constructors forward to Exception, the format overload
 * builds the message through ExceptionHelpers.SafeStringFormat, and the protected constructor
 * supports serialization.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.GAP
{
  [Serializable]
  public class GapException : Exception
  {
    public GapException()
    {
    }

    public GapException(string message)
      : base(message)
    {
    }

    public GapException(string message, Exception inner)
      : base(message, inner)
    {
    }

    public GapException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
    {
    }

    protected GapException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {

    }
  }
}
