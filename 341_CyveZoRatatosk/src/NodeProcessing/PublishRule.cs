namespace CyveZo.Ratatosk.NodeProcessing
{
    using System;
    using CyveZo.Ratatosk.Communication;

    /// <summary>
    /// A rule for publishing a node        
    /// </summary>
    public sealed class PublishRule
    {
        /// <summary>        
        /// Gets the name of the rule.
        /// </summary>        
        public string RuleName { get; }
        
        /// <summary>        
        /// Gets the rule.
        /// </summary>        
        public Predicate<FittingNetworkNode> Rule { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PublishRule" /> class.
        /// </summary>
        /// <param name="ruleName">Name of the rule.</param>
        /// <param name="rule">The rule.</param>
        /// <exception cref="System.ArgumentNullException">
        /// </exception>
        public PublishRule(string ruleName, Predicate<FittingNetworkNode> rule)
        {
            // Both arguments are required, so MatchRules never meets a null rule or name.
            RuleName = ruleName ?? throw new ArgumentNullException(nameof(ruleName));
            Rule = rule ?? throw new ArgumentNullException(nameof(rule));
        }

        public override string ToString()
        {
            return @"RuleName: " + RuleName;            
        }
    }
}
