/*
 * Runs an external program with no window and with stdout and stderr redirected, waits for it
 * without blocking, and returns its exit code and the text of both streams. If the token is
 * canceled during the wait, the process is killed and the cancellation exception is rethrown, so
 * the caller gets no result for that run.
 */
using System.Diagnostics;
using System.Text;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

public class Executor(string program, string? args = null)
{
    private string program = program;
    private string? args = args;
    private ILogger logger = LogManager.GetLogger();

    public async Task<ExecutionResult> ExecuteAsync(CancellationToken cancelToken)
    {
        var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = program,
                Arguments = args,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            }
        };

        try
        {
            var output = new StringBuilder();
            // Both streams share one builder, so output and error lines are interleaved in arrival
            // order rather than grouped; the two events fire on separate threads, so the one
            // handler they share locks each append.
            DataReceivedEventHandler append = (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The PID is read once, right after Start, so the log lines in the cancel path can
            // still name the process.
            var pid = process.Id;

            logger.Info($"{program} {args}");
            logger.Info($"Process started. PID={pid}.");

            try
            {
                // Cancellation only ends this wait; the catch below is what stops the child
                // process.
                await process.WaitForExitAsync(cancelToken);
            }
            catch (OperationCanceledException)
            {
                logger.Info($"Canceled process ({pid}).");

                try
                {
                    process.Kill();
                }
                catch (Exception e)
                {
                    logger.Warning($"Failed to kill process ({pid}).", e);
                }

                // Even when Kill succeeds, the caller sees OperationCanceledException rather than
                // an ExecutionResult.
                throw;
            }

            logger.Info($"Process exited with exit code {process.ExitCode}.");

            // Each stream ends with a null-data event, and AppendLine turns it into an empty line;
            // removing CR and trimming drops those lines and leaves text with LF line breaks only.
            var opText = output.ToString().Replace("\r", "").Trim();
            return new ExecutionResult(process.ExitCode, opText);
        }
        finally
        {
            // This also runs when Start throws, for example when the program can't be found, so
            // the Process object is still released.
            process.Dispose();
        }
    }
}
