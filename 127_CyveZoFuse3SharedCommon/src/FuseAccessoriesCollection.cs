/*
 * Wraps a private list of FuseAccessory items that callers can enumerate and index, with removal
 * that also unpairs each removed accessory and marks it ToUnpair. Items come in only through the
 * constructors, which copy a given sequence into a new list or start empty on null. Lookups go
 * straight to the list, while GetIndexByType counts a position within one accessory type.
 * PropertyChanged is raised through OnPropertyChanged, which any caller can invoke.
 */
using CyveZo.XPlatform.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyveZo.Fuse3.Shared.Common
{
    public class FuseAccessoriesCollection : IEnumerable<FuseAccessory>, INotifyPropertyChanged
    {
        /// <summary>
        /// Both constructors assign a list here, so the members below use it without null checks.
        /// </summary>
        private readonly List<FuseAccessory> _Accessories;
        public int Count
        {
            get { return _Accessories.Count; }
        }

        public FuseAccessory this[int index]
        {
            get { return _Accessories[index]; }
        }

        public FuseAccessoriesCollection()
        {
            _Accessories = new List<FuseAccessory>();
        }

        public FuseAccessoriesCollection(IEnumerable<FuseAccessory> items)
        {
            // ToList builds a new list, so later changes to the caller's source sequence do not
            // reach this collection.
            _Accessories = items != null ? items.ToList() : null;
            if (_Accessories == null)
                _Accessories = new List<FuseAccessory>();
            OnPropertyChanged("Accessories");
        }

        public bool Contains(FuseAccessory item)
        {
            return _Accessories.Contains(item);
        }

        public bool Remove(FuseAccessory item)
        {
            // Removes the item from the list as well as unpairing it and marking it ToUnpair.
            return Remove(item, true);
        }

        /// <summary>
        /// With isRemoved false the item stays listed but is still unpaired and marked ToUnpair.
        /// Returns true for any non-null item, listed or not.
        /// </summary>
        public bool Remove(FuseAccessory item, bool isRemoved)
        {
            if (item != null)
            {
                if (isRemoved)
                {
                    _Accessories.Remove(item);
                }
                item.UnPair();
                item.PairingActionType = FusePairingAction.ToUnpair;
                return true;
            }
            return false;
        }

        public int IndexOf(FuseAccessory item)
        {
            return _Accessories.IndexOf(item);
        }

        /// <summary>
        /// Returns the item's zero-based position among only the items of the given type, or
        /// int.MinValue when it is not among them. For types A, B, A and the third item as target,
        /// B is skipped and the result is 1.
        /// </summary>
        public int GetIndexByType(FuseAccessory item, FuseAccessoryType type)
        {
            var itemCount = 0;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Type == type)
                {
                    // Matches by reference, unlike Contains and IndexOf, which use the list's
                    // default equality.
                    if (ReferenceEquals(this[i], item))
                        return itemCount;
                    itemCount++;
                }
            }
            return int.MinValue;
        }

        /// <summary>
        /// Return items as IEnumerable
        /// </summary>
        public IEnumerable<FuseAccessory> ToEnumerable()
        {
            return _Accessories?.AsEnumerable();
        }

        #region IEnumerable<FuseAccessory> Members

        public System.Collections.Generic.IEnumerator<FuseAccessory> GetEnumerator()
        {
            return _Accessories.GetEnumerator();
        }

        #endregion IEnumerable<FuseAccessory> Members

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Accessories.GetEnumerator();
        }

        #endregion IEnumerable Members

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
