/*
 * Window code-behind that lets the title bar drag the window, a button minimize it, and text boxes
 * stay scrolled to their newest text.
 */
namespace Zenratec.Hdp.Timeback.Recovery.GUI;

public partial class MainWindow {
    public MainWindow() {
        InitializeComponent();
    }

    private void TitleBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            DragMove();
    }

    private void MinimizeButton_Click(object sender, System.Windows.RoutedEventArgs e) {
        WindowState = System.Windows.WindowState.Minimized;
    }

    private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
        var txt = (System.Windows.Controls.TextBox) sender;
        // Moving the caret to the end and scrolling to its right edge keeps the last appended text
        // visible.
        txt.CaretIndex = txt.Text.Length;
        txt.ScrollToHorizontalOffset(txt.GetRectFromCharacterIndex(txt.CaretIndex)
            .Right);
    }
}
