/*
 * Runs a .ps1 file in Windows PowerShell with optional extra arguments, logs its output and
 * returns the Executor result unchanged.
 */
namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

public class PowerShellScript
{
	private string scriptFile;
	private string? scriptArgs;
	private ILogger logger;

	public PowerShellScript(string file, string? args = null)
	{
		scriptFile = file;
		scriptArgs = args;
		logger = LogManager.GetLogger();
	}

	public async Task<ExecutionResult> ExecuteAsync(CancellationToken cancelToken)
	{
		if (!File.Exists(scriptFile))
		{
			throw new FileNotFoundException(scriptFile);
		}

		var shell = @"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe";
		// -NoProfile skips profile scripts and Bypass lifts execution-policy blocks; anything
		// after the file path is passed to the script.
		var args = $@"-NoProfile -ExecutionPolicy Bypass -File ""{scriptFile}"" {scriptArgs}";
		var executor = new Executor(shell, args);
		var result = await executor.ExecuteAsync(cancelToken);
		logger.Info($"PowerShell output:\n{result.Output}");
		return result;
	}
}
