/*
 * Pairs a version with a build date and formats them as major.minor.build, dropping the revision,
 * followed by the year/month/day date in parentheses.
 */
namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

public record AppVersion(Version Version, DateTime BuildDate) {
    public override string ToString() {
        string versionStr = $"{Version.Major}.{Version.Minor}.{Version.Build}";
        string dateStr = BuildDate.ToString("yyyy/MM/dd");
        return $"{versionStr} ({dateStr})";
    }
}
