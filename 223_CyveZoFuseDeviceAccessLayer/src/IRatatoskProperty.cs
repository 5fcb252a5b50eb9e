namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// Raised with the property name and its new value. The same signature serves both value-change
    /// and enable-state notifications.
    /// </summary>
    public delegate void InstrumentPropertyDelegate(string propertyName, object newValue);

    /// <summary>
    /// Holds one instrument property. Set returns a bool reporting whether the value was accepted,
    /// so callers should check it rather than assume the write took effect.
    /// </summary>
    public interface IRatatoskProperty
    {
        event InstrumentPropertyDelegate InstrumentPropertyEvent;

        event InstrumentPropertyDelegate InstrumentPropertyEnable;

        object Get();

        bool IsEnabled();

        bool Set(object NewValue);

        void ClearEventBinding();

        void SetEventBinding();

        /// <summary>
        /// Gets matching value from allowedValues collection. 
        /// In this context this method was created for handling CodingStage, but now can be used to get full featureValue from partial one. For instance FBTA -> FeedBackTargetApplication, or FE_HW*2 -> FE_HW.
        /// </summary>
        /// <param name="featureId">This is the name of the feature</param>
        /// <param name="featureValuePartial">This is the partial value, which text is the beginning of full featureValue</param>
        /// <returns>full featureValue</returns>
        string GetFullNameFromAllowedValues(string featureId, string featureValuePartial);
    }
}
