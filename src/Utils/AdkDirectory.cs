using System.IO;

using Microsoft.Win32;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Provides the directory paths for ADK and PE.
/// </summary>
public static class AdkDirectory
{
    /// <summary>
    /// Gets directory which contains ADK.
    /// </summary>
    public static string? KitsRoot =>
        Registry.GetValue(
            "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows Kits\\Installed Roots",
            "KitsRoot10", null) as string;

    /// <summary>
    /// Gets ADK directory path.
    /// </summary>
    public static string? AdkRoot =>
        KitsRoot != null ? Path.Combine(
            KitsRoot, "Assessment and Deployment Kit") : null;

    /// <summary>
    /// Gets PE directory path.
    /// </summary>
    public static string? PeRoot =>
        AdkRoot != null ? Path.Combine(
            AdkRoot, "Windows Preinstallation Environment") : null;
}
