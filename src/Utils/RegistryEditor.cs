/*
 * Drives reg.exe against one root key: load mounts a hive file under it, add writes string values
 * beneath it, and unload detaches it. Every command shares the constructor's cancellation token. A
 * non-zero exit logs the tool output and throws MediaCreatorException.
 */
namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

internal class RegistryEditor
{
	private string rootKey;
	private CancellationToken cancellationToken;
	private ILogger logger;

	public RegistryEditor(string keyName, CancellationToken cancelToken)
	{
		rootKey = keyName;
		cancellationToken = cancelToken;
		logger = LogManager.GetLogger();
	}

	public async Task LoadAsync(string fileName)
	{
		await ExecuteAsync($"load \"{rootKey}\" \"{fileName}\"");
	}

	public async Task UnloadAsync()
	{
		await ExecuteAsync($"unload \"{rootKey}\"");
	}

	public async Task AddAsync(string subkey, string valueName, object? data)
	{
		// Only string data is accepted; any other type, null included, throws before reg runs.
		var valueType =
			data is string
			? "REG_SZ"
			: throw new NotSupportedException();
		await ExecuteAsync(
			$"add \"{rootKey}\\{subkey}\" /f" +
			$" /v \"{valueName}\"" +
			$" /t \"{valueType}\"" +
			$" /d \"{data}\"");
	}

	private async Task ExecuteAsync(string command)
	{
		var reg = new Executor("reg", command);
		var res = await reg.ExecuteAsync(cancellationToken);
		if (res.ExitCode != 0)
		{
			logger.Error(res.Output);
			throw new MediaCreatorException();
		}
	}
}
