using System;
using System.ComponentModel.Design;
using CyveZo.Ratatosk.Core.Properties;


namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Defines a common interface for ProtectedPointerTableEntry and ExtendedProtectedPointerTableEntry.
    /// Since the table entries underneath the hood are very different (the Address is handled differently for instance)
    /// we cannot simply opt for a convenient base class with two derived classes. Instead we would have to define
    /// a the minimum function/properties that is the same across the two entries in the pointer tables. This include
    /// name and the association with it having data contained wihin that labelled area.
    /// </summary>
    public abstract class ProtectedPointerCollectionEntry
    {
        /// <summary>
        /// Backing field for Address; the setter rejects negatives, so it stays at zero or above
        /// unless a subclass overrides Address with its own storage.
        /// </summary>
        private int _address;
        private string _name;

        /// <summary>
        /// A Hardware Layout provider will need to listen to the hardware layout item which is the master of the given
        /// subordinate item in order to maintain the name binding between the master (layout item) and subordinate (the
        /// entry).
        /// </summary>
        public EventHandler<ComponentRenameEventArgs> EntryReNamed;

        /// <summary>
        /// Gets or sets the Name of the pointer table entry. Name is required.
        /// </summary>
        public string Name
        {
            // Null until a subclass constructor assigns Name, so reading it before then returns
            // null.
            get { return this._name; }
            set
            {
                // Whitespace-only names are rejected as well as null and empty ones, so every
                // named entry has visible text.
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Name could not be null or empty", "Name");
                }

                // Setting the same name again raises no event, so listeners see only real renames.
                if (this._name == value) return;

                // The old name is kept before the field is overwritten, so the event reports both
                // names; on the first assignment the old name is null.
                var oldName = this._name;
                this._name = value;

                // ReSharper disable once UseNullPropagation
                if (EntryReNamed != null) EntryReNamed(this, new ComponentRenameEventArgs(this, oldName, this._name));
            }
        }

        /// <summary>
        /// The Address of the hardware description map.
        /// This address is relative to the first Layout item of the Description Map.
        /// </summary>
        /// <value>The address.</value>
        public virtual int Address
        {
            get { return this._address; }
            set
            {
                if (value < 0)
                {
                    // Zero is allowed; only negative addresses are rejected.
                    throw new ArgumentException(Resources.NonNegativeNumberRequired, "Address");
                }
                this._address = value;
            }
        }

        /// <summary>
        /// The number of bytes the Address points to and is allowed to be read out. This is in documentation
        /// referred to as the Protected Reads field.
        /// </summary>
        /// <value>Number of integers (32-bits) that cannot be overwritten.</value>
        public abstract long ReadLengthInBytes { get; set; }
    }
}
