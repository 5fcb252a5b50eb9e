/*
 * Item statuses with implicit values 0 to 11, Undefined being the default, each carrying a
 * numeric-string Description; those strings do not follow declaration order, and Ratings carries
 * "0".
 */
using System;
using System.ComponentModel;

namespace CyveZo.Fuse2.Patient.Support
{
    public enum ROSStatus
    {
        [Description("9472")]
        Undefined,

        [Description("9474")]
        New,

        [Description("9475")]
        Closed,

        [Description("9473")]
        Saved,

        [Description("9476")]
        Sent,

        [Description("9477")]
        Accepted,

        [Description("9478")]
        Rejected,

        [Description("9479")]
        Obsolete,

        [Description("9480")]
        Downloaded,

        [Description("9481")]
        Failed,

        [Description("9521")]
        DispenserFit,

        [Description("0")]
        Ratings,
    }
}
