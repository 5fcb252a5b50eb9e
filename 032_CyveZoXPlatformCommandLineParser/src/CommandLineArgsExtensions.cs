using System.Threading.Tasks;
using CommandLine;
using Microsoft.Extensions.Logging;

namespace CyveZo.XPlatform.CommandLineParser;

/// <summary>Extension utilities for handling command-line arguments, errors, and exception logging.</summary>
public static class CommandLineArgsExtensions
{
    /// <summary>Extracts a boolean value from command line arguments by searching for the specified argument.</summary>
    /// <param name="args">The array of command line arguments to search through.</param>
    /// <param name="arg">The argument name to search for.</param>
    /// <param name="comparisonType">The string comparison type to use when searching for the argument. Defaults to OrdinalIgnoreCase.</param>
    /// <returns>
    ///     True if the argument is present and either has no value or has a boolean value of "true"; otherwise, false if
    ///     the argument is present with a "false" value or not found.
    /// </returns>
    public static bool GetBooleanArgs(this string[] args, string arg, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
    {
        return GetBooleanArgsCore(args, arg, comparisonType);
    }

    /// <summary>Processes command line parsing errors and handles them appropriately based on their type.</summary>
    /// <param name="errors">The collection of errors that occurred during command line argument parsing.</param>
    /// <param name="logger">The logger instance for logging error information. Can be null if logging is not required.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a boolean value. Always returns false as no action is required to continue.</returns>
    public static Task<bool> HandleErrorsBoolAsync(this IEnumerable<Error> errors, ILogger logger)
    {
        // The result is always false regardless of how many errors were passed.
        HandleErrors(errors, logger);

        return Task.FromResult(false);
    }

    /// <summary>Processes command line parsing errors and handles them appropriately based on their type.</summary>
    /// <param name="errors">The collection of errors that occurred during command line argument parsing.</param>
    /// <param name="logger">The logger instance for logging error information. Can be null if logging is not required.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the integer -1, indicating a failure condition.</returns>
    public static Task<int> HandleErrorsIntAsync(this IEnumerable<Error> errors, ILogger logger)
    {
        // The result is always -1, even for an empty error collection.
        HandleErrors(errors, logger);

        return Task.FromResult(-1);
    }

    /// <summary>Logs an exception and all its inner exceptions to the console error stream.</summary>
    /// <param name="ex">The exception to log along with its entire exception chain.</param>
    public static void LogExceptionChain(this Exception ex)
    {
        LogExceptionChainCore(ex);
    }

    private static bool GetBooleanArgsCore(this string[] args, string arg, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
    {
        var result = false;

        if (args is not null)
        {
            for (var i = 0; i < args.Length; i++)
            {
                // Null entries are skipped because of the null-conditional Equals.
                if (args[i]?.Equals(arg, comparisonType) == true)
                {
                    // Check for an optional following value
                    if (i + 1 < args.Length && !args[i + 1].StartsWith("--") && bool.TryParse(args[i + 1], out var parsed))
                    {
                        result = parsed;
                        // Only the first matching occurrence is used; later repeats of the same
                        // flag are ignored.
                        break;
                    }

                    // If flag present without value, treat as true
                    result = true;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Only each error's Tag is logged, not its details; a null logger or null collection logs
    /// nothing.
    /// </summary>
    private static void HandleErrors(this IEnumerable<Error> errors, ILogger logger)
    {
        if (errors is not null)
        {
            foreach (var e in errors)
            {
                logger?.LogError("Command line parsing error: {Error}", e.Tag);
            }
        }
    }

    private static void LogExceptionChainCore(this Exception ex)
    {
        // Messages print outermost first, one line per exception; AggregateException siblings
        // beyond InnerException are not visited.
        for (var inner = ex; inner is not null; inner = inner.InnerException)
        {
            Console.Error.WriteLine(inner.Message);
        }
    }
}
