/*
 * Keeps a browser-style history as a linked list of strings with a cursor on the current entry.
 * Record inserts after the cursor and drops everything ahead of it. GetPreviousValue and
 * GetNextValue move the cursor and return its entry, or null when no step is possible.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    internal class UriHistoryHandler : IDisposable
    {
        private LinkedList<string> _History;
        private LinkedListNode<string> _CurrentItem;

        /// <summary>
        /// Also true for an empty history, where there is no cursor.
        /// </summary>
        public bool IsHome => !CanGoBack();

        public UriHistoryHandler()
        {
            _History = new LinkedList<string>();
        }

        public void SetHome(string historyItem)
        {
            _History.AddFirst(historyItem);
            _CurrentItem = _History.First;
        }

        public string GetHomeValue()
        {
            return _History.First?.Value;
        }

        public void Record(string historyItem)
        {
            // A string already anywhere in the list is ignored, and the cursor does not move to
            // it.
            if (!_History.Contains(historyItem))
            {
                if (_CurrentItem is not null)
                {
                    _History.AddAfter(_CurrentItem, historyItem);
                    _CurrentItem = _CurrentItem.Next;
                    // With A, B, C and the cursor on A, recording D gives A, D, B, C, and this
                    // call trims it to A, D.
                    ClearAfter(_CurrentItem);
                }
                else
                {
                    // The first recorded item becomes the home entry and the cursor.
                    SetHome(historyItem);
                }
            }
        }

        public bool CanGoBack()
        {
            return _CurrentItem?.Previous is not null;
        }

        public string GetPreviousValue()
        {
            string value = null;
            if (CanGoBack())
            {
                _CurrentItem = _CurrentItem.Previous;
                value = _CurrentItem.Value;
            }
            return value;
        }

        public string GetNextValue()
        {
            string value = null;
            if (CanGoForward())
            {
                _CurrentItem = _CurrentItem.Next;
                value = _CurrentItem.Value;
            }
            return value;
        }

        public bool CanGoForward()
        {
            return _CurrentItem?.Next is not null;
        }

        public void Clear()
        {
            _History.Clear();
            _CurrentItem = null;
        }

        private void ClearAfter(LinkedListNode<string> node)
        {
            var nodeToRemove = node.Next;
            var nodeToKeep = node.Next;
            while (nodeToRemove is not null)
            {
                // Next is saved before Remove because a removed node no longer links to the rest
                // of the list.
                nodeToKeep = nodeToRemove.Next;
                _History.Remove(nodeToRemove);
                nodeToRemove = nodeToKeep;
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
