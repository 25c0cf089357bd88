using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Provides functionality to download ADK and PE.
/// </summary>
public class AdkDownloader
{
    private CancellationToken cancelToken;
    private ILogger logger;

    /// <summary>
    /// Constructors.
    /// </summary>
    /// <param name="cancelToken">Cancellation token.</param>
    public AdkDownloader(CancellationToken cancelToken)
    {
        this.cancelToken = cancelToken;
        logger = LogManager.GetLogger();
    }

    /// <summary>
    /// Downloads ADK.
    /// </summary>
    /// <returns>Returns the temporary file path.</returns>
    /// <exception cref="AdkDownloaderException" />
    public async Task<string> DownloadAdkAsync()
    {
        // The link id must stay paired with the version threshold used in CheckVersion, or a fresh
        // download could still fail the check.
        string linkId = OperatingSystem.Version >=
            WindowsVersions.V24H2 ? "2289980" : "2120254";
        return await DownloadAsync(linkId);
    }

    /// <summary>
    /// Downloads PE.
    /// </summary>
    /// <returns>Returns the temporary file path.</returns>
    /// <exception cref="AdkDownloaderException" />
    public async Task<string> DownloadPeAsync()
    {
        string linkId = OperatingSystem.Version >=
            WindowsVersions.V24H2 ? "2289981" : "2120253";
        return await DownloadAsync(linkId);
    }

    private async Task<string> DownloadAsync(string linkId)
    {
        string url = $"https://go.microsoft.com/fwlink/?linkid={linkId}";
        // A new GUID per call keeps repeated or parallel downloads from overwriting each other;
        // the caller owns and must delete the file.
        string outFileName = Path.Combine(Path.GetTempPath(), $"HDP_{Guid.NewGuid()}.exe");
        logger.Info($"URL: {url}; save to: {outFileName}.");

        try
        {
            // Allow redirect to get the download url.
            using var httpClient = new HttpClient();
            // The link answers with a redirect to the real installer, which HttpClient follows by
            // default.
            using var srcStream = await httpClient.GetStreamAsync(url, cancelToken);
            using var dstStream = File.Create(outFileName);
            await srcStream.CopyToAsync(dstStream, cancelToken);
            return outFileName;
        }
        catch (OperationCanceledException)
        {
            // A download cut short leaves no partial file behind, since the caller never gets its
            // path.
            File.Delete(outFileName);
            // Cancellation is rethrown separately so callers can tell it from a failed download,
            // which becomes AdkDownloaderException.
            throw new OperationCanceledException(
                $"Canceled download {linkId}.");
        }
        catch (Exception ex)
        {
            // The original exception is only logged, since AdkDownloaderException carries no inner
            // exception.
            logger.Error(ex.ToString());
            File.Delete(outFileName);
            throw new AdkDownloaderException();
        }
    }
}
