/*
 * Runs short /bin/sh scripts through Executor to check the exit code, the merged output and that
 * cancelling ends the process.
 */
using Xunit;
using Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

namespace RecoveryMediaCreator.Tests;

public class ExecutorTests
{
    [Fact]
    public async Task ExecuteAsync_ReturnsExitCodeAndMergedTrimmedOutput()
    {
        // The script writes a CRLF line, a stderr line and a blank line, then exits 3; the asserts
        // expect the CR removed and the ends trimmed.
        var executor = new Executor("/bin/sh", "-c \"printf 'out\\r\\n'; echo err >&2; echo; exit 3\"");

        var result = await executor.ExecuteAsync(CancellationToken.None);

        Assert.Equal(3, result.ExitCode);
        Assert.DoesNotContain('\r', result.Output);
        Assert.Equal(result.Output.Trim(), result.Output);
        // The lines are sorted because stdout and stderr lines can arrive in either order.
        var lines = result.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Order();
        Assert.Equal(["err", "out"], lines);
    }

    [Fact]
    public async Task ExecuteAsync_WhenCancelled_EndsProcessAndThrows()
    {
        var marker = Path.Combine(Path.GetTempPath(), $"executor-{Guid.NewGuid()}");
        var executor = new Executor("/bin/sh", $"-c \"sleep 1; echo done > '{marker}'\"");
        // This fires at 200 ms, well before the 1 s sleep ends.
        using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(200));

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => executor.ExecuteAsync(cts.Token));

        // Had the shell survived the cancel, it would write the marker after its sleep.
        await Task.Delay(TimeSpan.FromSeconds(1.5));
        Assert.False(File.Exists(marker));
    }
}
