using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Orders a command: it must run before the named command ("Component.Command").
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class RunBeforeAttribute : Attribute
    {
        /// <summary>
        /// Gets the name of the other command.
        /// </summary>
        public string RunBeforeName { get; private set; }

        public RunBeforeAttribute(string runBeforeName)
        {
            if (string.IsNullOrEmpty(runBeforeName))
                throw new ArgumentException("Command name cannot be empty", "runBeforeName");

            RunBeforeName = runBeforeName;
        }
    }
}
