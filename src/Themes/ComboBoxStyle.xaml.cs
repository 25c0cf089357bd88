/*
 * Code-behind for a ComboBox style resource dictionary, where a left click on an element in the
 * ComboBox template flips the drop-down open or closed.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Themes;

public partial class ComboBoxStyle : ResourceDictionary
{
	public ComboBoxStyle()
	{
		InitializeComponent();
	}

	private void ComboBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		var cb = (ComboBox)((FrameworkElement)sender).TemplatedParent;
		cb.IsDropDownOpen = !cb.IsDropDownOpen;
		e.Handled = true;
	}
}
