/*
 * Checks the installed .NET Framework once, before first use of App, and exits with code 1 if it
 * is missing or too old. Startup then logs the version, keeps the app alive until an explicit
 * shutdown, and sends unhandled dispatcher exceptions to a handler that logs them, shows an error
 * box and closes the app.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Zenratec.Hdp.Timeback.Recovery.GUI.Logger;
using Zenratec.Hdp.Timeback.Recovery.GUI.Resources.Strings;
using Zenratec.Hdp.Timeback.Recovery.GUI.Utils;
using Strings = Zenratec.Hdp.Timeback.Recovery.GUI.Resources.Strings.Strings;

namespace Zenratec.Hdp.Timeback.Recovery.GUI;

public partial class App : Application
{
    public const string AssemblyName = "HDP Recovery Media Creator";
    public static Configuration Config { get; }
    private ILogger logger = LogManager.GetLogger();

    static App()
    {
        Config = new Configuration();
        CheckDotnetFramework();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        logger.Info($"App started. Version: {AppUtils.GetAppVersion()}");
        // Closing windows never ends the process; only Shutdown calls, such as the one in the
        // exception handler, do.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        DispatcherUnhandledException += HandleUncaughtException;
        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        logger.Info("App exited.");
        base.OnExit(e);
    }

    private void HandleUncaughtException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        logger.Error(e.Exception.ToString());
        MessageBoxWindow.Show(new MessageBoxStyle
        {
            Icon = MessageBoxIcon.Error,
            Message = Strings.UnexpectedError,
            Button1 = new MessageBoxButtonStyle(Strings.Close, false, 90)
        });
        // Marking the exception handled suppresses WPF's default crash path, so the following
        // Shutdown still runs OnExit.
        e.Handled = true;

        Shutdown();
    }

    private static void CheckDotnetFramework()
    {
        using var ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
        // A missing key, a non-int value or a Release below 461808 fails the check; the default 0
        // covers a missing value.
        if (ndpKey?.GetValue("Release", 0) is not int ndpVersion || ndpVersion < 461808)
        {
            MessageBox.Show(Strings.DotnetFrameworkNotFound, Strings.AppStartError, MessageBoxButton.OK, MessageBoxImage.Error);
            Process.Start(new ProcessStartInfo("https://dotnet.microsoft.com/en-us/download/dotnet-framework") { UseShellExecute = true });
            Environment.Exit(1);
        }
    }
}
