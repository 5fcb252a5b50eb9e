using CommandLine;

using DRANOZA.SQLiteManager.Core.Common;
using DRANOZA.SQLiteManager.OpenSQLCipher.CommandLine;
using DRANOZA.SQLiteManager.OpenSQLCipher.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace DRANOZA.SQLiteManager.OpenSQLCipher;

public static class Program
{
    /// <summary>
    /// Runs the parsed verb on its service and exits with the service's result.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        using var provider = new ServiceCollection()
            .AddLogging(builder => builder.AddConsole())
            .RegisterServices()
            .BuildServiceProvider();
        using var scope = provider.CreateScope();
        var services = scope.ServiceProvider;

        var result = await Parser.Default.ParseArguments<CheckAccessOptions, ChangePasswordOptions, QueryOptions>(args)
            .MapResult(
                (CheckAccessOptions options) => RunAsync(options, services.GetRequiredService<SQLiteAccessService>().RunAsync),
                (ChangePasswordOptions options) => RunAsync(options, services.GetRequiredService<SQLitePasswordService>().RunAsync),
                (QueryOptions options) => RunAsync(options, services.GetRequiredService<SQLiteQueryService>().RunAsync),
                _ => Task.FromResult(Result.Failure));

        return (int)result;
    }

    private static async Task<Result> RunAsync<T>(T options, Func<T, Task<Result>> run) where T : BaseOptions
    {
        using (options)
        {
            return await run(options);
        }
    }
}
