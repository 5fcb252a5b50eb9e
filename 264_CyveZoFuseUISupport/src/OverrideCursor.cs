/*
 * Sets the WPF mouse override cursor for a using block; a static stack shared by all instances
 * restores the previous cursor, so nested blocks must be disposed in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.Support
{
    public class OverrideCursor : IDisposable
    {
        public OverrideCursor(Cursor changeToCursor)
        {
            _Stack.Push(changeToCursor);
            if (Mouse.OverrideCursor != changeToCursor)
                Mouse.OverrideCursor = changeToCursor;
        }

        #region IDisposable Members

        public void Dispose()
        {
            _Stack.Pop();
            // An empty stack gives null, which removes the override.
            Cursor cursor = _Stack.Count > 0 ? _Stack.Peek() : null;
            if (cursor != Mouse.OverrideCursor)
                Mouse.OverrideCursor = cursor;
        }

        #endregion

        private static Stack<Cursor> _Stack = new Stack<Cursor>();
    }
}
