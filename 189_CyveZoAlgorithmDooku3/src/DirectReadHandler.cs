/*
 * Base for typed read results: ReadFromDevice hands the decoded name-to-value map to Setup, which
 * subclasses then query.
 */
using System.Collections.Generic;

namespace CyveZo.Algorithm.Dooku3
{
    public class DirectReadHandler : IDirectReadHandler
    {
        protected Dictionary<string, object> VariableList;

        public void Setup(Dictionary<string, object> setup)
        {
            VariableList = setup;
        }
    }
}
