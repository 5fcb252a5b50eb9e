namespace CyveZo.Ratatosk.Communication.Strategies.HiCommandingService
{
    using System.Collections.Generic;

    /// <summary>
    /// Commands for HiCommandingServiceStrategy.
    /// </summary>
    public abstract class HiCommandingServiceCommand
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="HiCommandingServiceCommand"/> class from being created.
        /// </summary>
        protected HiCommandingServiceCommand()
        {
        }
    }

    /// <summary>
    /// Operations for HiCommandingServiceStrategy.
    /// </summary>
    public abstract class HiCommandingServiceOperation
    {
        /// <summary>
        /// Gets the HI commanding service commands.
        /// </summary>
        /// <value>
        /// The HI commanding service commands.
        /// </value>
        public virtual IReadOnlyList<HiCommandingServiceCommand> HiCommandingServiceCommands { get;  }

        /// <summary>
        /// Initializes a new instance of the <see cref="HiCommandingServiceOperation" /> class.
        /// </summary>
        /// <param name="hiCommandingServiceCommands">The HI commanding service commands.</param>
        protected HiCommandingServiceOperation(IReadOnlyList<HiCommandingServiceCommand> hiCommandingServiceCommands)
        {
            // The list reference is kept as given and is not copied. The parameterless constructor
            // leaves the property null. Because the property is virtual, a derived class that
            // overrides it bypasses the value set here.
            this.HiCommandingServiceCommands = hiCommandingServiceCommands;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="HiCommandingServiceOperation"/> class from being created.
        /// </summary>
        protected HiCommandingServiceOperation()
        {
        }
    }
}
