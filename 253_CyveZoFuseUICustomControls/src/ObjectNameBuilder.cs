/*
 * Collects ObjectName values in an observable list so a compound name can be assembled piece by
 * piece, searched, sliced and rendered as one string. Strings are wrapped as ObjectName with id 0,
 * and builders are merged by appending the other builder's elements in order. ToString joins each
 * element's StringValue with no separator. Dispose clears the list and sets it to null. After
 * that, adds are silently dropped, counts and searches report empty, and GetSubObjectName throws.
 */
#region Using Directives

using System;
using System.Text;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;

using CyveZo.Fuse.Common;

#endregion Using Directives

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// This class serves as a helper to the ObjectName class, especially
    /// when it comes to constructing compound ObjectName instances.  May
    /// contain helper methods to ObjectName class that don't directly deal
    /// in string concatenation.
    /// </summary>
    public class ObjectNameBuilder : DependencyObject, IDisposable
    {
        /// <summary>
        /// Returned by GetFirstPositionOf when no element matches or the list is gone.
        /// </summary>
        public const int NPOS = -1;

        /// <summary>
        /// Lets Dispose run its release step just once.
        /// </summary>
        private bool _IsDisposed;

        public ObjectNameBuilder()
        {
        }

        public ObjectNameBuilder(string newString) : this()
        {
            if (newString == null)
                throw new ArgumentNullException("Cannot seed ObjectNameBuilder with a null value");

            Add(newString);
        }

        public ObjectNameBuilder(ObjectName name) : this()
        {
            if (name == null)
                throw new ArgumentNullException("Cannot seed ObjectNameBuilder with a null value");

            Add(name);
        }

        public ObjectNameBuilder(ObjectNameBuilder builder) : this()
        {
            if (builder == null)
                throw new ArgumentNullException("Cannot seed ObjectNameBuilder with a null value.");

            Add(builder);
        }

        public void Add(string newString)
        {
            if (newString == null)
                throw new ArgumentNullException("Cannot add null string to ObjectNameBuilder.");

            // After Dispose the list is null, and the string is dropped without error.
            if (_Elements != null)
                _Elements.Add(new ObjectName(0, newString)); //stringId is 0, means unknown.
        }

        public void Add(ObjectName newObjectName)
        {
            if (newObjectName == null)
                throw new ArgumentNullException("Cannot add null to ObjectNameBuilder.");

            if (_Elements != null)
                _Elements.Add(newObjectName);
        }

        /// <summary>
        /// Appends the other builder's elements in their current order, using the same element
        /// objects. Nothing is added when either list is null.
        /// </summary>
        public void Add(ObjectNameBuilder concat)
        {
            if (concat == null)
                throw new ArgumentNullException("Cannot add null to ObjectNameBuilder");

            if (_Elements == null || concat.Elements == null)
                return;

            foreach (var element in concat.Elements)
            {
                _Elements.Add(element);
            }
        }

        public void Clear()
        {
            if (_Elements != null)
                _Elements.Clear();
        }

        public int GetElementCount()
        {
            if (_Elements != null)
                return _Elements.Count;

            return 0;
        }

        public bool ContainsObjectNameWithId(string objectNameId)
        {
            if (_Elements != null)
            {
                // Compares the text form of each element's StringID, so the id has to be passed in
                // that text form. The first match decides.
                var obj = _Elements.FirstOrDefault(on => on.StringID.ToString() == objectNameId);
                if (obj != null)
                    return true;
            }

            return false;
        }

        public bool ContainsObjectNameWithValue(string objectNameValue)
        {
            if (_Elements != null)
            {
                var obj = _Elements.FirstOrDefault(on => on.StringValue == objectNameValue);
                if (obj != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a new instance of the ObjectNameBuilder consisting of a subset
        /// of the existing instance's internal ObjectName collection, defined by
        /// a 0-based index and a number of elements count.
        /// </summary>
        /// <param name="start">The 0-based starting index to capture ObjectNames.</param>
        /// <param name="number">The number of elements used to capture ObjectNames.</param>
        /// <returns>A new ObjectNameBuilder instance comprised of a subset of ObjectNames.</returns>
        /// <exception cref="System.ArgumentException">
        /// Thrown in parameters reference an ObjectNames that are out of range of the 
        /// existing instance's ObjectName collection.
        /// </exception>
        public ObjectNameBuilder GetSubObjectName(int start, int number)
        {
            if (_Elements == null)
                throw new InvalidOperationException("Cannot retrieve sub object name when underlying elements collection is null");

            // The end bound is exclusive. With 4 elements, start 1 and number 3 takes indices 1 to
            // 3, but start 3 and number 2 reaches 5, which is past 4, and throws. A negative
            // number passes this check and yields an empty builder.
            if (start < 0 || (start + number) > _Elements.Count)
                throw new ArgumentException("Parameters requesting out of range elements.");

            // The result is filled through Add(ObjectName), so it holds the same element objects
            // as this builder rather than new ones.
            var result = new ObjectNameBuilder();

            for (int i = start; i < start + number; i++)
            {
                result.Add(_Elements[i]);
            }

            return result;
        }

        public int GetFirstPositionOf(string objectNameValue)
        {
            // The Contains check also covers a null list. The loop then returns the index of the
            // first element whose text matches, so with A, B, A a search for A gives 0.
            if (ContainsObjectNameWithValue(objectNameValue))
            {
                var position = 0;
                foreach (var on in _Elements)
                {
                    if (on.StringValue == objectNameValue)
                        return position;

                    position++;
                }
            }

            return ObjectNameBuilder.NPOS;
        }

        #region Public

        public override string ToString()
        {
            // Elements are joined with no separator: "Dev" and "ice" give "Device". An empty or
            // disposed builder gives an empty string.
            var result = new StringBuilder(string.Empty);
            if (_Elements != null)
            {
                foreach (var element in _Elements)
                {
                    result.Append(element.StringValue);
                }
            }

            return result.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the live collection, so callers can change it directly and its observers see
        /// each change. It is null after Dispose.
        /// </summary>
        public ObservableCollection<ObjectName> Elements
        {
            get { return _Elements; }
        }

        #endregion Properties

        #region IDisposable

        /// <summary>
        /// A second call does nothing, because _IsDisposed skips the release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (_IsDisposed == false)
            {
                if (disposing == true)
                {
                    ReleaseManagedResources();
                }

                _IsDisposed = true;
            }
        }

        private void ReleaseManagedResources()
        {
            if (_Elements != null)
                _Elements.Clear();

            _Elements = null;
        }

        #endregion

        #region Members

        /// <summary>
        /// Created while the instance is built, before any constructor body runs, so the seeding
        /// constructors can add to it.
        /// </summary>
        private ObservableCollection<ObjectName> _Elements = new ObservableCollection<ObjectName>();

        #endregion Members
    }
}
