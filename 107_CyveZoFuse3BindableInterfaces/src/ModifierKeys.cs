/*
 * Flag set of modifier keys, each a separate bit, so Control|Shift is 6.
 */
using System;

namespace CyveZo.Fuse3.Bindable.Interfaces;

[Flags]
public enum ModifierKeys
{
    None = 0,
    Alt = 1,
    Control = 2,
    Shift = 4,
    Windows = 8
}
