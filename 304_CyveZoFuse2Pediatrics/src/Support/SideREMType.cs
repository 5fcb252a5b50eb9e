/*
 * Bindable pairing of one ear side with one REM data type, with changes reported through
 * BindableBase. The constructor requires a monaural side and a data type other than Unknown.
 * Equality and hashing use both properties, so two instances for the same ear and type compare
 * equal. Because both properties can change, an instance used as a dictionary key or set member
 * must not be changed while stored.
 */
using System;

using Prism.Mvvm;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.Support
{
    /// <summary>
    /// Holds a combination of <see cref="EarSide"/>
    /// and <see cref="RemDataType"/>
    /// </summary>
    public class SideREMType : BindableBase, ISideREMType
    {
        #region Fields

        private EarSide _Side;
        private RemDataType _RemDataType;

        #endregion

        #region Properties

        public EarSide Side
        {
            get
            {
                return _Side;
            }
            set
            {

                // SetProperty stores the value and raises PropertyChanged only when the value
                // differs from the current one.
                SetProperty(ref _Side, value);
            }
        }

        public RemDataType RemDataType
        {
            get
            {
                return _RemDataType;
            }
            set
            {

                SetProperty(ref _RemDataType, value);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentException for RemDataType.Unknown or a side that is not monaural. The
        /// property setters do not repeat this check.
        /// </summary>
        public SideREMType(EarSide side, RemDataType remDataType)
        {
            // Validation runs before either property is assigned, so an invalid pair is never
            // stored.
            ValidateArguments(side, remDataType);

            Side = side;
            RemDataType = remDataType;
        }

        #endregion

        #region Object Overrides

        public override bool Equals(object obj)
        {
            bool isEqual = false;

            if (obj is SideREMType)
            {
                SideREMType type = (SideREMType)obj;
                // The is test also accepts derived types, comparing only Side and RemDataType.
                isEqual = type.Side == Side && type.RemDataType == RemDataType;
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            // The hash combines the same two fields that Equals compares, keeping equal instances
            // in the same bucket.
            int hashCode = -1024029979;
            hashCode = hashCode * -1521134295 + Side.GetHashCode();
            hashCode = hashCode * -1521134295 + RemDataType.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // Joins the two enum names with a single space.
            return Side + " " + RemDataType;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The data type is checked first, so an Unknown type with a non-monaural side reports only
        /// the data type message.
        /// </summary>
        private void ValidateArguments(EarSide side, RemDataType remDataType)
        {
            if (remDataType == RemDataType.Unknown)
            {
                throw new ArgumentException("Specify RECD or REUG REM data type");
            }

            if (!side.IsMonaural())
            {
                throw new ArgumentException("Specify right or left Ear Side");
            }
        }

        #endregion
    }
}
