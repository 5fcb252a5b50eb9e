/*
 * Binds HiCommandingServiceStrategy to the generic strategy description by passing the strategy
 * type and its attribute straight to the base constructor, with no logic of its own.
 */
using System;

using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;

namespace CyveZo.Ratatosk.Communication.Strategies.Description
{
    /// <summary>
    /// Type definition for communication strategies.
    /// </summary>
    internal sealed class HiCommandingServiceStrategyDescription : CommunicationStrategyDescription<HiCommandingServiceStrategy>
    {
        public HiCommandingServiceStrategyDescription(Type type, ImplementsCommunicationStrategyAttribute attribute) : base(type, attribute)
        {
        }
    }
}
