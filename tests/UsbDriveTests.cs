/*
 * Checks UsbDrive's display text with and without a drive letter, under invariant culture.
 */
using System.Globalization;
using Xunit;
using Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

namespace RecoveryMediaCreator.Tests;

public class UsbDriveTests
{
    public UsbDriveTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

    [Fact]
    public void ToString_WithDriveLetter_ShowsLetterAndSize()
    {
        var drive = new UsbDrive { DiskIndex = 1, Size = 16008609792, Model = "USB Disk", DriveLetter = "E:" };

        // 16008609792 / 1024³ ≈ 14.909, so the size is shown in binary gigabytes rounded to two
        // places.
        Assert.Equal("(E:) [14.91 GB]", drive.ToString());
    }

    [Fact]
    public void ToString_WithoutDriveLetter_ShowsDiskIndexAndModel()
    {
        var drive = new UsbDrive { DiskIndex = 2, Size = 16008609792, Model = "USB Disk" };

        Assert.Equal("Disk 2 (USB Disk)", drive.ToString());
    }
}
