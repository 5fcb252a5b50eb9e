using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Orders a command: it must run after the named command ("Component.Command").
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class RunAfterAttribute : Attribute
    {
        /// <summary>
        /// Gets the name of the other command.
        /// </summary>
        public string RunAfterName { get; private set; }

        public RunAfterAttribute(string runAfterName)
        {
            if (string.IsNullOrEmpty(runAfterName))
                throw new ArgumentException("Command name cannot be empty", "runAfterName");

            RunAfterName = runAfterName;
        }
    }
}
