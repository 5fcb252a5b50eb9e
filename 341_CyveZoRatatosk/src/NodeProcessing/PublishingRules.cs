using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.NodeProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using CyveZo.Ratatosk.Communication;

    /// <summary>
    /// The <see cref="PublishingRules"/> allows for checking received nodes in FittingNetworkProcessors before they are published
    /// </summary>
    public sealed class PublishingRules
    {
        private readonly ILogger _logger;
        private readonly List<PublishRule> _rules;

        [SuppressMessage("ReSharper", "ConvertIfStatementToNullCoalescingExpression")]
        [CLSCompliant(false)]
        public PublishingRules(ILogger logger)            
        {            
            _rules = new List<PublishRule>();
            if (logger == null)
                logger = new NullLogger();
            _logger = logger;            
        }
        /// <summary>
        /// Adds the rules.        
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Rules are null</exception>
        /// <param name="rules">The rules.</param>
        public void AddRules(params PublishRule[] rules)
        {
            if (rules == null)
                throw new ArgumentNullException(@"rules");

            _rules.AddRange(rules);
        }
        /// <summary>
        /// Checks if a <see cref="FittingNetworkNode" /> matches any rules.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Node is null</exception>
        /// <param name="node">The node to check</param>        
        /// <returns>
        ///   <c>True</c> if the <see cref="FittingNetworkNode" /> matches any rule, otherwise <c>False</c>.
        /// </returns>
        public bool MatchRules(FittingNetworkNode node)
        {
            if (node == null)
                throw new ArgumentNullException(@"node");

            // An empty rule set publishes every node. Once any rule is added, a node must match at
            // least one of them.
            if (!_rules.Any())
                return true; // if no active rules, publish the node

            foreach (var publishRule in _rules)
            {
                try
                {
                    // Rules are tried in the order they were added, and the first match returns.
                    if (publishRule.Rule(node))
                    {
                        return true;
                    }
                }
                catch (Exception exception)
                {
                    // A throwing rule is logged and treated as a non-match, so one faulty rule
                    // cannot block the rest.
                    _logger.Error(exception, @"Error while evaluating rule " + publishRule.RuleName + @": " + exception.Message);
                    continue;
                }

                _logger.Debug("Node " + node.GetIdentifier() + ", does not match rule '" + publishRule.RuleName + @"'");
            }

            return false;
        }
    }
}
