/*
 * Results and icons for two-button message boxes; None is each default.
 */
namespace Zenratec.Hdp.Timeback.Recovery.GUI;

public enum MessageBoxResult
{
	None,
	Button1,
	Button2,
}

public enum MessageBoxIcon
{
	None,
	Error,
	Warning,
	Information,
}
