/*
 * Builds the ISO output. It reports progress 0.9, runs MakeWinPEMedia to write WinPE.iso inside
 * the working directory, and copies that file under an unused, version-stamped name in the save
 * folder. It then deletes the temporary copy. The context's cancellation token can stop the tool
 * run or the copy.
 */
using Zenratec.Hdp.Timeback.Recovery.GUI.Resources.Strings;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

internal class IsoMediaHelper
{
	private MediaCreationContext creationContext;
	private ILogger logger;

	public IsoMediaHelper(MediaCreationContext context)
	{
		creationContext = context;
		logger = LogManager.GetLogger();
	}

	public async Task MakeIsoAsync()
	{
		logger.Info("Media Creation > Making ISO media...");
		creationContext.Progress.Report(
			new MediaCreationStatus(
				.9,
				Strings.CreatingBootImage,
				Strings.CreatingIsoMedia));

		var tempIso = Path.Combine(creationContext.WorkingDirectory, "WinPE.iso");
		var adkTool = new AdkToolExecutor(
			"MakeWinPEMedia",
			$"/ISO /f \"{creationContext.WorkingDirectory}\" \"{tempIso}\"");
		await adkTool.ExecuteAsync(creationContext.CancelToken);
		logger.Info($"Created a ISO media in '{tempIso}'.");

		var outputIso = GetIsoName();
		try
		{
			using (var src = File.OpenRead(tempIso))
			using (var dst = File.OpenWrite(outputIso))
			{
				await src.CopyToAsync(dst, creationContext.CancelToken);
			}
		}
		catch
		{
			// A copy cut short by a cancel or an error leaves no partial ISO in the save folder.
			File.Delete(outputIso);
			throw;
		}
		logger.Info($"Saved ISO media to '{outputIso}'.");

		// A failed delete of the temporary ISO only logs a warning, because the saved copy is
		// already complete.
		try
		{
			File.Delete(tempIso);
		}
		catch (Exception e)
		{
			logger.Warning($"Failed to delete {tempIso}.", e);
		}
	}

	/// <summary>
	/// Picks the first free name: with version 2.3.4 it tries ZENRATEC_Recovery_Media_2.3.4.iso,
	/// then _1.iso, _2.iso and so on.
	/// </summary>
	private string GetIsoName()
	{
		var folder = creationContext.IsoSaveFolder;
		var version = AppUtils.GetAppVersion().Version;
		var prefix = $"ZENRATEC_Recovery_Media_{version.Major}.{version.Minor}.{version.Build}";
		var file = $"{folder}\\{prefix}.iso";
		if (!File.Exists(file))
		{
			return file;
		}

		for (var i = 1; i < int.MaxValue; i++)
		{
			file = $"{folder}\\{prefix}_{i}.iso";
			if (!File.Exists(file))
			{
				return file;
			}
		}

		throw new InvalidOperationException("No available file name.");
	}
}
