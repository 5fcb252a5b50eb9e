using System.Reflection;
using CommandLine;

namespace CyveZo.XPlatform.CommandLineParser;

/// <summary>
/// Provides helper methods to convert a strongly-typed options object into a string[] compatible with Parser.Parse().
/// This enables reuse of attribute-based parsing (e.g., [Option], [Verb]) for control commands or interactive commands.
/// </summary>
public static class CommandLineArgsBuilder
{
    /// <summary>
    /// Builds a string[] from an options object, respecting [Option] and [Verb] attributes.
    /// </summary>
    /// <typeparam name="T">Options type with CommandLine attributes.</typeparam>
    /// <param name="options">Options instance to serialize to args.</param>
    /// <param name="isQuoted">Whether to wrap values with spaces in quotes. Default: true.</param>
    /// <returns>string[] suitable for Parser.Parse().</returns>
    public static string[] BuildArgs<T>(T options, bool isQuoted = true)
        where T : class
    {
        return BuildArgsCore<T>(options, isQuoted);
    }

    /// <summary>
    /// Output order is verb, then properties in reflection order; a null required option throws
    /// ArgumentException, a null optional one is skipped.
    /// </summary>
    private static string[] BuildArgsCore<T>(T options, bool isQuoted)
        where T : class
    {
        var args = new List<string>();

        // Optional Verb at the beginning, if present
        var verb = typeof(T).GetCustomAttribute<VerbAttribute>();
        // Only a non-blank verb name is emitted, always as the first element.
        if (!string.IsNullOrWhiteSpace(verb?.Name))
        {
            args.Add(verb.Name);
        }

        // Build options as --LongName value or --LongName (for bool true)
        var properties = typeof(T).GetProperties();
        foreach (var prop in properties)
        {
            var option = prop.GetCustomAttribute<OptionAttribute>();

            if (option is null)
            {
                continue;
            }

            var longName = option.LongName;

            var required = option.Required;
            var value = prop.GetValue(options);

            if (value is null)
            {
                if (required)
                {
                    throw new ArgumentException($"Required option '--{longName}' is missing.");
                }
                continue;
            }

            var key = $"--{longName}";

            // Bool is matched by exact type, so a nullable bool falls through to the ToString
            // branch and is emitted as "--name True".
            if (prop.PropertyType == typeof(bool))
            {
                if ((bool)value!)
                {
                    args.Add(key);
                }
                continue;
            }

            // String is excluded because it implements IEnumerable<char>, not IEnumerable<string>;
            // blank items are dropped and an all-blank list emits nothing.
            if (value is IEnumerable<string> enumerable && prop.PropertyType != typeof(string))
            {
                var items = enumerable.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                if (items.Length == 0)
                {
                    continue;
                }

                // With separator ',' items a and b become "--tags a,b"; without one the key
                // repeats per item.
                if (option.Separator != '\0')
                {
                    var joined = string.Join(option.Separator, items);
                    args.Add(key);
                    args.Add(QuoteIfNeeded(joined, isQuoted));
                }
                else
                {
                    foreach (var item in items)
                    {
                        args.Add(key);
                        args.Add(QuoteIfNeeded(item, isQuoted));
                    }
                }
                continue;
            }

            // Any other value uses ToString; a blank result drops the key as well.
            var text = value.ToString();
            if (!string.IsNullOrWhiteSpace(text))
            {
                args.Add(key);
                args.Add(QuoteIfNeeded(text, isQuoted));
            }
        }

        return args.ToArray();
    }

    /// <summary>
    /// Quoting adds wrapping quotes only; embedded quotes are not escaped, so a value like say "hi"
    /// becomes "say "hi"".
    /// </summary>
    private static string QuoteIfNeeded(string value, bool isQuoted)
    {
        if (!isQuoted)
        {
            return value;
        }

        // Only space, semicolon, double quote and equals trigger quoting; tabs and other
        // whitespace do not.
        if (value.Contains(' ') || value.Contains(';') || value.Contains('"') || value.Contains('='))
        {
            return $"\"{value}\"";
        }

        return value;
    }
}
