/*
 * Each instance pushes its cursor onto one static stack and sets Mouse.OverrideCursor; Dispose
 * pops the top and shows the next cursor down, or none, so dispose in reverse creation order.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;

namespace CyveZo.Fuse.UI.UICommon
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

      Cursor cursor = _Stack.Count > 0 ? _Stack.Peek() : null;

      if (Mouse.OverrideCursor != cursor)
      {
        Mouse.OverrideCursor = cursor;
      }
    }

    #endregion

    private static Stack<Cursor> _Stack = new Stack<Cursor>();
  }

}
