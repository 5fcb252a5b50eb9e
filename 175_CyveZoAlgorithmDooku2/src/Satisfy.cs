/*
 * Turns the blackboard's satisfy progress from a percentage into a fraction and writes it to both
 * slots of a two-element data-logging array; for example, 40 becomes {0.4, 0.4}.
 */
namespace CyveZo.Algorithm.Dooku2
{
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.Core;
    using CyveZo.Ratatosk.Product;

    public class Satisfy : BlackboardComponent
    {
        public void CommitSatisfyProgress(Channel channel)
        {
            var percentage = this.Blackboard.Properties.GetSatisfyProgress();
            var dataLoggingSatisfyProgressPercentage = new double[] { percentage / 100.0, percentage / 100.0 };
            this.Blackboard.Properties["DataLoggingUpdateSatisfyProgressPercentage"].Value = dataLoggingSatisfyProgressPercentage;
        }
    }
}
