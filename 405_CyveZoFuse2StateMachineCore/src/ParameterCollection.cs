using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.StateMachineCore
{
    /// <summary>
    /// The parameters of a state machine, one per name: adding a name again replaces its value.
    /// </summary>
    public class ParameterCollection : List<Parameter>
    {
        /// <summary>
        /// The parameter of that name, or an empty one when there is none.
        /// </summary>
        public Parameter this[string name]
        {
            get { return this.FirstOrDefault(x => x.Name == name) ?? new Parameter(name, null); }
        }

        public void Add(string name, object value)
        {
            var parameter = this.FirstOrDefault(x => x.Name == name);
            if (parameter != null)
            {
                parameter.Value = value;
            }
            else
            {
                Add(new Parameter(name, value));
            }
        }

        public bool Has(string name)
        {
            return this.Any(x => x.Name == name);
        }

        public bool HasValue(string name)
        {
            return this.Any(x => x.Name == name && x.Value != null);
        }

        public bool HasAnyOfTheseParameters(params string[] names)
        {
            return this.Any(x => names.Contains(x.Name));
        }

        public void Remove(string name)
        {
            RemoveAll(x => x.Name == name);
        }

        public void RemoveThese(params string[] names)
        {
            RemoveAll(x => names.Contains(x.Name));
        }

        public void RemoveParameterByValue(object value)
        {
            RemoveAll(x => Equals(x.Value, value));
        }

        public IEnumerable<Parameter> TakeOnlyThese(IEnumerable<string> names)
        {
            return this.Where(x => names.Contains(x.Name)).ToList();
        }

        /// <summary>
        /// Adds the given parameters, replacing the values of names already held.
        /// </summary>
        public void Merge(ParameterCollection parameters)
        {
            parameters?.ForEach(x => Add(x.Name, x.Value));
        }
    }
}
