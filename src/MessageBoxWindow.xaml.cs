/*
 * Custom modal message box: a style record gives the icon, title, message and optional overrides
 * for two buttons, and Show builds and shows the window through the UI-thread helper. The click
 * handler stores which button closed the window in Result, which Show reads afterwards.
 */
using Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

namespace Zenratec.Hdp.Timeback.Recovery.GUI;

public record MessageBoxStyle {
    public MessageBoxIcon Icon { get; init; }
    public string? Title { get; init; }
    public required string Message { get; init; }

    // null for default text
    public MessageBoxButtonStyle? Button1 { get; init; }

    public MessageBoxButtonStyle? Button2 { get; init; }
}

public record MessageBoxButtonStyle(string Text, bool IsPrimary = false, int Width = 90);

public partial class MessageBoxWindow {
    public static MessageBoxResult Show(MessageBoxStyle style) {
        MessageBoxWindow? window = null;
        // The window is built and shown on the UI thread, whichever thread calls Show.
        WpfUtils.RunOnUIThread(() => {
            window = new() {
                Icon = style.Icon
            };
            window.TitleTextBlock.Text = style.Title;
            window.MessageTextBlock.Text = style.Message;

            SetButtonStyle(window.Button1, style.Button1);
            SetButtonStyle(window.Button2, style.Button2);

            window.ShowDialog();
            window.Activate();
        });
        // This relies on the callback having run and set window; a dialog closed without a button
        // click leaves Result at its default value.
        return window!.Result;
    }

    private static void SetButtonStyle(System.Windows.Controls.Button button, MessageBoxButtonStyle? style) {
        if (style is null)
            return; // default values
        button.Content = style.Text;
        // Only primary buttons get the "Primary" tag; others get an empty string, so an earlier
        // tag value never carries over.
        button.Tag = style.IsPrimary ? "Primary" : "";
        button.Width = style.Width;
    }

    /// <summary>
    /// Icon is registered as a dependency property so it can take part in WPF binding and styling;
    /// the empty metadata leaves the enum's default value.
    /// </summary>
    public static readonly System.Windows.DependencyProperty IconProperty = System.Windows.DependencyProperty.Register(
        nameof(Icon), typeof(MessageBoxIcon), typeof(MessageBoxWindow),
        new System.Windows.PropertyMetadata());

    public MessageBoxWindow() {
        InitializeComponent();
    }

    public MessageBoxIcon Icon {
        get { return (MessageBoxIcon) GetValue(IconProperty); }
        set { SetValue(IconProperty, value); }
    }

    public MessageBoxResult Result { get; set; }

    private void Button_Click(object sender, System.Windows.RoutedEventArgs e) {
        System.Windows.Controls.Button? button = sender as System.Windows.Controls.Button;
        // Any other sender, including a non-Button that makes the cast null, yields None.
        Result = button == Button1
            ? MessageBoxResult.Button1
            : button == Button2
                ? MessageBoxResult.Button2
                : MessageBoxResult.None;
        Close();
    }
}
