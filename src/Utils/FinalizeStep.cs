/*
 * Last media-creation step: it reports progress 0.99, removes the working directory and DISM
 * leftovers through CleanUpHelper, then waits one second.
 */
using Zenratec.Hdp.Timeback.Recovery.GUI.Resources.Strings;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

internal class FinalizeStep : MediaCreationStep
{
	public FinalizeStep(MediaCreationContext context) : base(context)
	{
	}

	public override async Task RunAsync()
	{
		logger.Info("Media Creation > Finalizing...");
		context.Progress.Report(
			new MediaCreationStatus(
				.99,
				Strings.Finalizing,
				Strings.CleaningUp));

		var cleaner = new CleanUpHelper(context);
		await cleaner.CleanUpAsync(context.CancelToken);

		// This pause takes no token, so it cannot be cancelled.
		await Task.Delay(TimeSpan.FromSeconds(1));
	}
}
