/*
 * Runs a list of PowerShell commands by joining them with newlines into a uniquely named temporary
 * .ps1 file. The file is executed through PowerShellScript and deleted afterward, even when
 * execution fails or is cancelled.
 */
namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

public class PowerShell
{
	private string[] scriptLines;
	private ILogger logger;

	public PowerShell(params string[] cmdlets)
	{
		scriptLines = cmdlets;
		logger = LogManager.GetLogger();
	}

	public async Task<ExecutionResult> ExecuteAsync(CancellationToken cancelToken)
	{
		var script = string.Join('\n', scriptLines);
		logger.Info($"Executing PowerShell cmdlets:\n{script}");

		var scriptFile = Path.Combine(Path.GetTempPath(), $"HDP_{Guid.NewGuid()}.ps1");
		// Encoding.UTF8 writes a byte-order mark, without which Windows PowerShell reads the file as
		// ANSI.
		await File.WriteAllTextAsync(scriptFile, script, System.Text.Encoding.UTF8, cancelToken);

		try
		{
			var powershell = new PowerShellScript(scriptFile);
			return await powershell.ExecuteAsync(cancelToken);
		}
		finally
		{
			// A failed delete only logs a warning, so it never replaces the script's result or
			// exception.
			try
			{
				File.Delete(scriptFile);
			}
			catch (Exception e)
			{
				logger.Warning($"Failed to delete {scriptFile}.", e);
			}
		}
	}
}
