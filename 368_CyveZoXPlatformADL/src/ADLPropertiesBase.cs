namespace CyveZo.XPlatform.ADL
{
    /// <summary>
    ///     Main class for the ADL properties. Default constructor initializes standard ADL properties data.
    /// </summary>
    public class ADLPropertiesBase : AdlPropertiesBasic
    {
        public ADLPropertiesBase()
        {
        }

        public ADLPropertiesBase(ADLPropertiesBase basic) : base(basic)
        {
        }

        /// <summary>
        /// Returns only the base-level data. Derived types that do not override this lose their
        /// extra fields.
        /// </summary>
        public virtual ADLPropertiesBase DeepClone()
        {
            return new ADLPropertiesBase(this);
        }
    }
}
