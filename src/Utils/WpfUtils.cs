/*
 * Runs an action synchronously on the WPF UI thread, directly when already there.
 */
using System.Windows;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

public class WpfUtils
{
	public static void RunOnUIThread(Action action)
	{
		var d = Application.Current.Dispatcher;
		if (d.CheckAccess())
		{
			action();
		}
		else
		{
			d.Invoke(action);
		}
	}
}
