/*
 * Tears down what media creation leaves behind, using paths from the shared context. UnmountAsync
 * discards any image mounted at the mount directory, and CleanUpAsync deletes the working
 * directory and then runs DISM's WIM cleanup. Both run DISM with EnsureSuccess turned off.
 */
namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

internal class CleanUpHelper
{
	private MediaCreationContext creationContext;
	private ILogger logger;

	public CleanUpHelper(MediaCreationContext context)
	{
		creationContext = context;
		logger = LogManager.GetLogger();
	}

	public async Task UnmountAsync(CancellationToken cancelToken)
	{
		var mountDir = creationContext.MountDirectory;
		// Skip DISM entirely when the mount directory is absent.
		if (!Directory.Exists(mountDir))
		{
			return;
		}

		// /Discard drops changes to the mounted image instead of committing them.
		var dism = new AdkToolExecutor("DISM", $"/Unmount-Image /MountDir:{mountDir} /Discard");
		dism.EnsureSuccess = false;
		await dism.ExecuteAsync(cancelToken);
	}

	public async Task CleanUpAsync(CancellationToken cancelToken)
	{
		var workingDir = creationContext.WorkingDirectory;
		if (Directory.Exists(workingDir))
		{
			try
			{
				logger.Info($"Delete '{workingDir}'.");
				await Task.Run(() => Directory.Delete(workingDir, true), cancelToken);
			}
			catch (Exception e)
			{
				logger.Warning("Failed to delete working directory.", e);
			}
		}

		var dism = new AdkToolExecutor("DISM", "/cleanup-wim");
		dism.EnsureSuccess = false;
		await dism.ExecuteAsync(cancelToken);
	}
}
