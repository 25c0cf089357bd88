using System;
using System.Management;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Provides the OS information of the computer.
/// </summary>
static class OperatingSystem
{
    private static ILogger logger;

    /// <summary>
    /// Constructor.
    /// </summary>
    static OperatingSystem()
    {
        logger = LogManager.GetLogger();
        Name = "";
        // Defaults stand if the query returns no rows; with several rows the last one wins.
        Version = new Version();

        var mos = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
        foreach (ManagementObject mo in mos.Get())
        {
            Name = (string)mo["Caption"];
            // Win32_OperatingSystem reports a dotted string like "10.0.26100", which parses
            // directly into Version.
            Version = new Version((string)mo["Version"]);
        }
        logger.Info($"OS name: {Name}; version: {Version}.");
    }

    /// <summary>
    /// Gets OS name.
    /// </summary>
    public static string Name { get; }

    /// <summary>
    /// Gets OS version.
    /// </summary>
    public static Version Version { get; }
}
