/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace CyveZo.Fuse3.Evaluation.Common
{
    public class EvaluationCommon
    {
        public EvaluationCommon()
        {

        }
    }
}
