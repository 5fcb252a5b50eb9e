/*
 * Keeps an ordered list of fuse accessories that callers can count, index, enumerate and search,
 * with no member for adding items after construction. Remove can drop an accessory from the list
 * and always unpairs it. GetIndexByType gives an accessory's position among only the accessories
 * of its own type. Change notification goes through OnPropertyChanged.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyveZo.Fuse.Common
{
    public class FuseAccessories : IEnumerable<FuseAccessory>, INotifyPropertyChanged
    {
        private List<FuseAccessory> _Accessories;

        public int Count
        {
            get
            {
                return _Accessories.Count;
            }
        }

        public FuseAccessory this[int index]
        {
            get
            {
                return _Accessories[index];
            }
        }

        public FuseAccessories()
        {
            _Accessories = new List<FuseAccessory>();
        }

        public FuseAccessories(IEnumerable<FuseAccessory> items)
        {
            // ToList copies the sequence, so later changes to the caller's collection do not show
            // here; a null sequence throws.
            _Accessories = items.ToList();
            OnPropertyChanged("Accessories");
        }

        public bool Contains(FuseAccessory item)
        {
            return _Accessories.Contains(item);
        }

        public bool Remove(FuseAccessory item)
        {
            return Remove(item, true);
        }

        /// <summary>
        /// Passing false for isRemoved keeps the item in the list but still unpairs it; any
        /// non-null item returns true, even one not in the list.
        /// </summary>
        public bool Remove(FuseAccessory item, bool isRemoved)
        {
            var result = false;
            if (item != null)
            {
                if (isRemoved)
                {
                    _Accessories.Remove(item);
                }

                item.UnPair();   
                result = true;
            }

            return result;
        }

        public int IndexOf(FuseAccessory item)
        {
            return _Accessories.IndexOf(item);
        }

        /// <summary>
        /// Counts only same-type items before the match, compared by reference: for [A:X, B:Y,
        /// C:X], C with type X gives 1; an item not found gives int.MinValue.
        /// </summary>
        public int GetIndexByType(FuseAccessory item, FuseAccessoryType type)
        {
            var result = 0;
            for (var i = 0; i < Count; i++)
            {
                if (this[i].Type == type)
                {
                    if (ReferenceEquals(this[i], item))
                    {
                        return result;
                    }

                    result++;
                }
            }

            return int.MinValue;
        }

        public IEnumerator<FuseAccessory> GetEnumerator()
        {
            return _Accessories.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Accessories.GetEnumerator();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
