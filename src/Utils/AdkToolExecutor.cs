using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Provides functionality to execute console programs using ADK environment.
/// </summary>
public partial class AdkToolExecutor
{
    private string program;
    private string args;
    private ILogger logger;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="program">Program to execute.</param>
    /// <param name="args">Arguments for the program.</param>
    public AdkToolExecutor(string program, string args)
    {
        this.program = program;
        this.args = args;
        logger = LogManager.GetLogger();
        EnsureSuccess = true;
    }

    /// <summary>
    /// Gets or sets if the program should be successfully finished.
    /// </summary>
    public bool EnsureSuccess { get; set; }

    /// <summary>
    /// Executes the program.
    /// </summary>
    /// <param name="cancelToken">Cancellation token.</param>
    /// <exception cref="MediaCreatorException"></exception>
    /// <exception cref="IOException"></exception>
    public async Task ExecuteAsync(CancellationToken cancelToken)
    {
        string adkBat = $"{AdkDirectory.AdkRoot}\\Deployment Tools\\DandISetEnv.bat";
        // The environment batch file runs first and "&&" chains the tool into the same shell, so
        // the tool sees the kit's PATH and variables.
        var executor = new Executor(adkBat, $"&& {program} {args}");
        var result = await executor.ExecuteAsync(cancelToken);
        var validLines = result.Output
            .Split('\n')
            .Select(line => line.Trim())
            .Where(line => !string.IsNullOrEmpty(line) && !ProgressPattern().Match(line).Success);
        // Output is only logged; a failed run is reported by exit code alone.
        string filteredOutput = string.Join('\n', validLines);
        logger.Info($"ADK tool output:\n{filteredOutput}");

        // With EnsureSuccess false a nonzero exit code is ignored, for tools whose exit code is
        // not reliable.
        if (EnsureSuccess && result.ExitCode != 0)
        {
            throw new MediaCreatorException();
        }
    }

    /// <summary>
    /// Matches progress lines such as "[==  45.0%  ]", which are dropped so the log holds only
    /// meaningful output.
    /// </summary>
    [GeneratedRegex(@"^\[.+%.+\]")]
    private static partial Regex ProgressPattern();
}
