/*
 * Describes a USB disk by index, size and model; its text shows disk and model without a drive
 * letter, otherwise the letter and a readable size.
 */
namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

public record UsbDrive {
    public required uint DiskIndex { get; init; }
    public required ulong Size { get; init; }
    public required string Model { get; init; }
    public string? DriveLetter { get; set; }

    public override string ToString() {
        return string.IsNullOrEmpty(DriveLetter)
            ? $"Disk {DiskIndex} ({Model})"
            : $"({DriveLetter}) [{GetDisplayDiskSize()}]";
    }

    private string GetDisplayDiskSize() {
        string[] sizes = ["Bytes", "KB", "MB", "GB", "TB"];
        int order = 0;
        double len = this.Size;
        // Divides by 1024 until below 1024 or at TB, e.g. 1,610,612,736 → 1,572,864 KB → 1,536 MB
        // → 1.5 GB.
        while (len >= 1024 && order < sizes.Length - 1) {
            order++;
            len = len / 1024;
        }

        return $"{len:0.##} {sizes[order]}";
    }
}
