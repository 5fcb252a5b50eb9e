/*
 * Each flag is a distinct power of two and can be OR-combined; System supplies FlagsAttribute, and
 * zero has no named member.
 */
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    [Flags]
    public enum SourcePreference : int
    {
        Market = 0x1,
        Machine = 0x2,
        User = 0x4,
        Temp = 0x8,
        Pediatrics = 0x10
    };
}
