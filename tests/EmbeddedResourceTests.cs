using Xunit;
using Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

namespace RecoveryMediaCreator.Tests;

public class EmbeddedResourceTests
{
    // AppUtils.CopyResourceFileAsync reads "<root namespace>.Resources.<name>" from the program's
    // assembly; it cannot run here, since it loads the WPF App type for the root namespace.
    [Theory]
    [InlineData("Tools.7zr.exe", "MZ")]
    [InlineData("Scripts.dotnet-install.ps1", "#")]
    public void ProgramAssembly_HoldsResourceCopiedByMediaCreation(string resourceFile, string start)
    {
        var name = $"Zenratec.Hdp.Timeback.Recovery.GUI.Resources.{resourceFile}";

        using var stream = typeof(AppUtils).Assembly.GetManifestResourceStream(name);

        Assert.NotNull(stream);
        var head = new byte[start.Length];
        stream.ReadExactly(head);
        Assert.Equal(start, System.Text.Encoding.ASCII.GetString(head));
    }
}
