/*
 * Checks that texts from the Strings resource reach the code that uses them.
 */
using Xunit;
using Zenratec.Hdp.Timeback.Recovery.GUI.Resources.Strings;
using Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

namespace RecoveryMediaCreator.Tests;

public class StringsTests
{
    [Fact]
    public void MediaCreatorException_WithoutMessage_CarriesCreationErrorText()
    {
        var exception = new MediaCreatorException();

        Assert.False(string.IsNullOrEmpty(Strings.MediaCreationError));
        Assert.Equal(Strings.MediaCreationError, exception.Message);
        // The message must not carry the raw <NEW_LINE> marker.
        Assert.DoesNotContain("<NEW_LINE>", exception.Message);
    }

    [Fact]
    public void Downloading_FormattedWithName_HoldsName()
    {
        // This holds only if the format has a {0} slot for the name.
        Assert.Contains(".NET Runtime", string.Format(Strings.Downloading, ".NET Runtime"));
    }
}
