namespace CyveZo.Fuse2.StateMachineCore
{
    /// <summary>
    /// A named value the states of a state machine share through their context.
    /// </summary>
    public class Parameter
    {
        public Parameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; set; }

        /// <summary>
        /// The value as <typeparamref name="T"/>; default when it is absent or of another type.
        /// </summary>
        public T GetValueAs<T>()
        {
            return Value is T value ? value : default;
        }

        /// <summary>
        /// The value as <typeparamref name="T"/>; <paramref name="defaultValue"/> when it is absent or of another type.
        /// </summary>
        public T GetValueOrDefault<T>(T defaultValue)
        {
            return Value is T value ? value : defaultValue;
        }
    }
}
