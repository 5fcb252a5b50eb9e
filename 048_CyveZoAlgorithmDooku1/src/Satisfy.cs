/*
 * Writes the blackboard's satisfy progress percentage into the data-logging property as a
 * fraction.
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    public class Satisfy : BlackboardComponent
    {
        public void CommitSatisfyProgress(Ratatosk.Channel channel)
        {
            double satisfyProgressPerc = this.Blackboard.Properties.GetSatisfyProgress();
            // Both elements hold the same fraction, e.g. 40 becomes {0.4, 0.4}.
            double[] dataLogging_SatisfyProgressPercentage = new double[] { satisfyProgressPerc / 100, satisfyProgressPerc / 100 };

            Blackboard.Properties["DataLogging.SatisfyProgressPercentage"].Value = dataLogging_SatisfyProgressPercentage;
        }
    }
}
