/*
 * Reads the integer satisfy progress from the blackboard and stores it, divided by 100, twice in a
 * two-element logging array.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
	public class Satisfy : BlackboardComponent
	{
		public void CommitSatisfyProgress(Channel channel)
		{
			int satisfyProgress = (int)Blackboard.Properties["Satisfy.Progress"].Value;
			// Dividing by 100.0 keeps the fraction, so a progress of 45 becomes {0.45, 0.45}.
			Blackboard.Properties["DataLogging.SatisfyProgressPercentage"].Value = new double[2] {satisfyProgress / 100.0, satisfyProgress / 100.0};
		}
	}

}
