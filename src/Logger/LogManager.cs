namespace Zenratec.Hdp.Timeback.Recovery.GUI.Logger;

/// <summary>
/// Hands out the one logger that every class shares.
/// </summary>
public static class LogManager
{
    private static readonly ILogger logger = new FileLogger(
        Path.Combine(Path.GetTempPath(), $"{App.AssemblyName}.log"));

    public static ILogger GetLogger() => logger;
}
