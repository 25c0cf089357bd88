using System.Collections.Generic;
using System.Management;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Provides the utility functions for disks.
/// </summary>
public static class DiskUtils
{
    /// <summary>
    /// Gets the USB drives.
    /// </summary>
    public static UsbDrive[] GetUsbDrives()
    {
        var list = new List<UsbDrive>();

        using var mosDiskDrive = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
        foreach (ManagementObject mo in mosDiskDrive.Get())
        {
            // Ignore the non-removable media, such as the internal HDD.
            if (((string?)mo["MediaType"] ?? "").ToLower().Contains("removable media"))
            {
                string diskDriveID = (string)mo["DeviceID"];
                var usbDrive = new UsbDrive()
                {
                    DiskIndex = (uint)mo["Index"],
                    // A drive with no medium, such as an empty card reader, reports no size.
                    Size = (ulong?)mo["Size"] ?? 0,
                    Model = (string)mo["Model"]
                };
                // The drive is added before its partitions are searched, so a drive with no volume
                // is still listed with no drive letter.
                list.Add(usbDrive);

                // Search the associated partition.
                using var mosPartition = new ManagementObjectSearcher(
                    $"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{diskDriveID}'}} " +
                    $"WHERE AssocClass=Win32_DiskDriveToDiskPartition");
                foreach (ManagementObject mo2 in mosPartition.Get())
                {
                    string? partitionID = (string)mo2["DeviceID"];

                    // Search the logical disk of the partition.
                    using var mosLogicalDisk = new ManagementObjectSearcher(
                        $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partitionID}'}} " +
                        $"WHERE AssocClass=Win32_LogicalDiskToPartition");
                    foreach (ManagementBaseObject mo3 in mosLogicalDisk.Get())
                    {
                        // With several volumes only the last letter found is kept.
                        usbDrive.DriveLetter = (string)mo3["DeviceID"];
                    }
                }
            }
        }

        return list.ToArray();
    }
}
