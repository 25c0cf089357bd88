/*
 * Checks that AppVersion's text shows three version parts and the build date, with culture pinned.
 */
using System.Globalization;
using Xunit;
using Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

namespace RecoveryMediaCreator.Tests;

public class AppVersionTests
{
    [Fact]
    public void ToString_ShowsThreePartVersionAndBuildDate()
    {
        // This keeps the expected date separators independent of the machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var appVersion = new AppVersion(new Version(2, 1, 5, 7), new DateTime(2024, 3, 5, 14, 30, 0));

        Assert.Equal("2.1.5 (2024/03/05)", appVersion.ToString());
    }
}
