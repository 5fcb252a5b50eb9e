/*
 * Turns callbacks that return action names into functions usable as a command's
 * ParametersFunction, so the names are read again each time the command runs. The single-string
 * overload wraps its callback in a one-element array and hands it to the array overload, which
 * builds the dictionary.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse3.Analytics.Data.Models;

namespace CyveZo.Fuse3.Presentation.Extensions
{
    public static class AnalyticsExtensions
    {
        public static Func<IDictionary<object, object>> CreateParametersFunction(Func<string> actionFunction)
        {
            Func<IDictionary<object, object>> function = null;

            if (actionFunction != null)
            {
                function = CreateParametersFunction(() => new string[] { actionFunction() });
            }

            return function;
        }

        public static Func<IDictionary<object, object>> CreateParametersFunction(Func<string[]> actionFunction)
        {
            // A null callback gives a null function, which GetParameters treats as no extra
            // parameters.
            Func<IDictionary<object, object>> function = null;

            if (actionFunction != null)
            {
                function = () =>
                {
                    IDictionary<object, object> parametersDictionary = null;

                    string[] actions = actionFunction();

                    // A null array makes the function return null rather than an empty dictionary,
                    // and GetParameters then merges nothing.
                    if (actions != null)
                    {
                        parametersDictionary = new Dictionary<object, object>();

                        for (int i = 0; i < actions.Length; i++)
                        {
                            string action = actions[i];

                            // Null, empty and whitespace-only names are skipped: for example,
                            // ["Save", " "] yields one entry, "Action" mapped to an item with Id
                            // "Save".
                            if (!string.IsNullOrWhiteSpace(action))
                            {
                                ActionAnalyticsItem actionAnalyticsItem = new ActionAnalyticsItem
                                {
                                    Id = action
                                };

                                parametersDictionary.Add("Action", actionAnalyticsItem);
                            }
                        }
                    }

                    return parametersDictionary;
                };
            }

            return function;
        }
    }
}
