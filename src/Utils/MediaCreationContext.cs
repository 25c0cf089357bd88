namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// What one media creation works on, shared by all of its steps.
/// </summary>
public class MediaCreationContext
{
    public required MediaCreationType Type { get; init; }

    public required IProgress<MediaCreationStatus> Progress { get; init; }

    public required CancellationToken CancelToken { get; init; }

    public UsbDrive? UsbDrive { get; set; }

    public string? IsoSaveFolder { get; set; }

    /// <summary>
    /// The folder copype makes; fixed, so each run finds what an earlier one left, and free of
    /// spaces, since DISM gets it unquoted.
    /// </summary>
    public string WorkingDirectory { get; } =
        Path.Combine(Path.GetPathRoot(Environment.SystemDirectory) ?? "", "HDP_WinPE");

    /// <summary>
    /// The mount folder that copype creates inside the working directory.
    /// </summary>
    public string MountDirectory => Path.Combine(WorkingDirectory, "mount");
}
