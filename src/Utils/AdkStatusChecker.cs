using System;
using System.Diagnostics;
using System.IO;

using Version = System.Version;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Provides functionality to check ADK and PE are installed.
/// </summary>
public class AdkStatusChecker
{
    private static ILogger logger = LogManager.GetLogger();

    /// <summary>
    /// Gets if ADK is installed.
    /// </summary>
    /// <returns>Returns true, if ADK is installed.</returns>
    public bool GetAdkStatus()
    {
        string? adkRoot = AdkDirectory.AdkRoot;
        if (adkRoot == null)
        {
            return false;
        }
        // A missing registry root or missing tool both yield false, so callers cannot tell "not
        // installed" from "too old".
        string fileName = $"{adkRoot}\\Deployment Tools\\amd64\\DISM\\dism.exe";
        return CheckVersion(fileName);
    }

    /// <summary>
    /// Gets if PE is installed.
    /// </summary>
    /// <returns>Returns true, if PE is installed.</returns>
    public bool GetPeStatus()
    {
        string? peRoot = AdkDirectory.PeRoot;
        if (peRoot == null)
        {
            return false;
        }
        string fileName = $"{peRoot}\\amd64\\Media\\Boot\\Resources\\bootres.dll";
        return CheckVersion(fileName);
    }

    /// <summary>
    /// Never throws; every failure is logged and turned into false.
    /// </summary>
    private bool CheckVersion(string fileName)
    {
        try
        {
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);
            // ProductVersion must parse as a dotted version; a null or unparsable value throws and
            // is reported as not installed by the general catch.
            var fileVersion = new Version(fileVersionInfo.ProductVersion!);
            logger.Info($"ADK file: {fileName}; version: {fileVersion}.");

            // On 24H2 or later the kit must be at least build 26100.2454; older hosts accept any
            // 19041 or later kit, so both the file and the host decide the result.
            return OperatingSystem.Version >= WindowsVersions.V24H2 ?
                fileVersion >= new Version("10.0.26100.2454") :
                fileVersion >= new Version("10.0.19041.1");
        }
        catch (FileNotFoundException)
        {
            logger.Info($"Could not find {fileName}.");
            return false;
        }
        catch (Exception ex)
        {
            logger.Warning($"Failed to get the version of {fileName}.", ex);
            return false;
        }
    }
}
