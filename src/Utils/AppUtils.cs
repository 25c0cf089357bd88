using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Provides functionality to get the app information.
/// </summary>
public static class AppUtils
{
    private static ILogger logger = LogManager.GetLogger();
    private static AppVersion? appVersion;

    /// <summary>
    /// Gets the app version.
    /// </summary>
    /// <returns>Returns the app version and build time.</returns>
    public static AppVersion GetAppVersion()
    {
        // The result is cached after the first call; concurrent first calls may each compute it,
        // which yields the same value.
        if (appVersion != null)
        {
            return appVersion;
        }

        Version? version = Assembly.GetExecutingAssembly().GetName().Version;
        // The executable's last write time stands in for the build time.
        var fileTime = File.GetLastWriteTime(Environment.ProcessPath!);
        // Times are shown in Taipei time when that zone exists; otherwise local time is kept.
        if (TimeZoneInfo.TryFindSystemTimeZoneById("Taipei Standard Time", out var taipeiTimeZone))
        {
            fileTime = TimeZoneInfo.ConvertTime(fileTime, taipeiTimeZone);
        }
        return appVersion = new AppVersion(version!, fileTime);
    }

    /// <summary>
    /// Copies a resource file to specified directory.
    /// </summary>
    /// <param name="resourceFile">Resource filename.</param>
    /// <param name="targetFile">Full file path to copied.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns></returns>
    public static async Task CopyResourceFileAsync(
        string resourceFile, string targetFile, CancellationToken token)
    {
        // Ensure the directory exists.
        Directory.GetParent(targetFile)!.Create();

        // Delete the file if target already exists.
        if (File.Exists(targetFile))
        {
            // The existing file is removed first so File.Create starts from an empty file.
            File.Delete(targetFile);
        }

        logger.Info($"Copying resource '{resourceFile}' to '{targetFile}'...");

        var ns = typeof(App).Namespace;
        // Embedded resources are named by the root namespace plus folder and file, so the name
        // must match the build's resource path exactly.
        string resourcePath = $"{ns}.Resources.{resourceFile}";
        var asm = Assembly.GetExecutingAssembly();
        using Stream srcStream = asm.GetManifestResourceStream(resourcePath)
            ?? throw new FileNotFoundException(resourcePath);
        using FileStream dstStream = File.Create(targetFile);
        await srcStream.CopyToAsync(dstStream, token);
    }
}
