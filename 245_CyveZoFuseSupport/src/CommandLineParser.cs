using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.Support
{
    /// <summary>
    /// Parses switches of the form /X, -X or \X with an optional value after the first colon; only
    /// the first character after the prefix is the key.
    /// </summary>
    public class CommandLineParser
    {
        private readonly IDictionary<string, string> _CommandLineArguments;

        private const char _ValueSeperator = ':';
        private const string _Hyphen = "-";
        private const string _Slash = "/";
        private const string _BackSlash = "\\";

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLineParser"/> class.
        /// </summary>
        /// <param name="commandArgs">This shall be the args coming from the command line when the host exe is run.</param>
        public CommandLineParser(string[] commandArgs)
        {
            // A null args array yields an empty dictionary, so lookups then report no arguments.
            _CommandLineArguments = this.ParseCommandLine(commandArgs);
        }

        /// <summary>
        /// Determines whether the arguments has the supplied key.
        /// </summary>
        public bool HasArgument(char key)
        {
            // Keys are stored upper-cased with the invariant culture, so 'a' and 'A' name the same
            // switch.
            return _CommandLineArguments.ContainsKey(key.ToString().ToUpperInvariant());
        }

        /// <summary>
        /// To get a value for the supplied key.
        /// </summary>
        /// <param name="key">The key.</param>
        public string GetArgumentValue(char key)
        {
            var keyStr = key.ToString().ToUpperInvariant();
            if (_CommandLineArguments.ContainsKey(keyStr))
            {
                return _CommandLineArguments[keyStr];
            }
            // Null means the switch is absent; a switch given without a colon returns an empty
            // string instead.
            return null;
        }

        /// <summary>
        /// Parses the command line and add the arguments to the internal dictionary.
        /// </summary>
        /// <param name="args">The args.</param>
        private Dictionary<string, string> ParseCommandLine(string[] args)
        {
            var command = new Dictionary<string, string>();

            if (args == null)
            {
                return command;
            }

            foreach (var key in args)
            {
                //the key should be longer than 1 character, we will make a minimal check here.
                if (key.Length > 1)
                {
                    // Arguments without one of these prefixes, or only one character long, are
                    // skipped silently.
                    if (key.StartsWith(_Slash) || key.StartsWith(_Hyphen) || key.StartsWith(_BackSlash))
                    {
                        //trim the seperator for the key
                        var keyStr = key.ElementAt(1).ToString().ToUpperInvariant();
                        // When a switch repeats, the first occurrence wins and later ones are
                        // ignored.
                        if (command.ContainsKey(keyStr) == false)
                        {
                            var valueStr = string.Empty;

                            //check the seperator
                            if (key.Contains(_ValueSeperator))
                            {
                                //get the value for the key by extracting it manually. will not use Substring method.
                                valueStr = key.Remove(0, key.IndexOf(_ValueSeperator) + 1);
                            }

                            command.Add(keyStr, valueStr);
                        }
                    }
                }
            }

            return command;
        }
    }
}
