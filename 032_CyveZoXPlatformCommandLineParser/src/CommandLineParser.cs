using CommandLine;

namespace CyveZo.XPlatform.CommandLineParser;

/// <summary>Provides factory methods for creating parser instances.</summary>
public static class CommandLineParser
{
    /// <summary>Creates a default command-line parser instance.</summary>
    /// <returns>A configured <see cref="Parser" /> instance ready for parsing command line arguments.</returns>
    public static Parser CreateDefaultParser()
    {
        return new Parser(settings =>
        {
            // Unknown arguments are ignored instead of failing the parse, so typos in option names
            // pass silently.
            settings.IgnoreUnknownArguments = true; 
            settings.CaseSensitive = false;
            settings.CaseInsensitiveEnumValues = true;
            // Help and error text go to stderr, keeping stdout free for program output.
            settings.HelpWriter = Console.Error;
        });
    }
}
