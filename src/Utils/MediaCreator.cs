/*
 * Builds a recovery boot medium by running a fixed queue of steps that all share one
 * MediaCreationContext. The steps clear leftovers, copy the working files with copype, mount
 * boot.wim, add the .NET runtime, program files and optional packages to the mounted image, commit
 * the unmount, and then write the result to USB or ISO. Before its work, each step reports a
 * fraction to context.Progress, from 0 upward, and the final report is 1. MediaCreator keeps the
 * step that was running, so calling CreateMediaAsync again after a throw retries that step and
 * then goes on with the rest.
 */
using Strings = Zenratec.Hdp.Timeback.Recovery.GUI.Resources.Strings;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

public class MediaCreator
{
    private MediaCreationContext context;
    private ILogger logger;
    /// <summary>
    /// Steps leave this queue as they start and are never put back; only the step held in
    /// currentStep can run a second time.
    /// </summary>
    private Queue<MediaCreationStep> steps;
    /// <summary>
    /// Still set after a step throws. When the queue is empty, TryDequeue sets it back to null, so
    /// calling again after a full run only reports Finished.
    /// </summary>
    private MediaCreationStep? currentStep;

    public MediaCreator(MediaCreationContext context)
    {
        this.context = context;
        this.logger = LogManager.GetLogger();
        this.steps = new([
            new InitializeStep(context),
            new PrepareWorkingFilesStep(context),
            new MountImageStep(context),
            new DownloadDotNetRuntimeStep(context),
            new CopyProgramFilesStep(context),
            new AddPackageStep(context),
            new UnmountImageStep(context),
            new MakeMediaStep(context),
            new FinalizeStep(context),
        ]);
    }

    public async Task CreateMediaAsync()
    {
        logger.Info("Started media creation.");
        // Retry path: an earlier call stopped inside this step, so it runs again before the queue
        // continues. On a fresh instance this is null and the block is skipped.
        if (currentStep != null)
        {
            await currentStep.RunAsync();
        }

        while (steps.TryDequeue(out currentStep))
        {
            await currentStep.RunAsync();
        }

        // Reached only if every step completed; a throw from any step skips the Finished report.
        context.Progress.Report(new MediaCreationStatus(1, Strings.Strings.Finished));
    }

    public async Task CleanUpAsync()
    {
        logger.Info("Cleaning up...");
        var helper = new CleanUpHelper(context);
        // Default tokens can't be canceled, so this cleanup still runs after context.CancelToken
        // has fired.
        await helper.UnmountAsync(default);
        await helper.CleanUpAsync(default);
    }
}

/// <summary>
/// Base for the queued steps. Each one gets the same context, reads its paths and token from it,
/// and reports progress through it.
/// </summary>
internal abstract class MediaCreationStep
{
    protected ILogger logger = LogManager.GetLogger();
    protected MediaCreationContext context;

    protected MediaCreationStep(MediaCreationContext context) => this.context = context;

    public abstract Task RunAsync();
}

class InitializeStep(MediaCreationContext context) : MediaCreationStep(context)
{
    public override async Task RunAsync()
    {
        logger.Info($"Media Creation > Initializing...");
        context.Progress.Report(new MediaCreationStatus(0, Strings.Strings.Initializing));

        var helper = new CleanUpHelper(context);
        // Clears mounts and working files left by an earlier run before copype and DISM reuse the
        // same directories.
        await helper.UnmountAsync(context.CancelToken);
        await helper.CleanUpAsync(context.CancelToken);

        await Task.Delay(TimeSpan.FromSeconds(1));
    }
}

class PrepareWorkingFilesStep(MediaCreationContext context) : MediaCreationStep(context)
{
    public override async Task RunAsync()
    {
        logger.Info($"Media Creation > Preparing working files...");
        context.Progress.Report(new MediaCreationStatus(
            0.1, Strings.Strings.CreatingBootImage, Strings.Strings.PreparingWorkingFiles)
        );

        // copype creates the media tree in WorkingDirectory, including media\sources\boot.wim,
        // which the next step mounts.
        var arguments = "amd64 " + context.WorkingDirectory;
        var tool = new AdkToolExecutor("copype", arguments);
        await tool.ExecuteAsync(context.CancelToken);
    }
}

class MountImageStep(MediaCreationContext context) : MediaCreationStep(context)
{
    public override async Task RunAsync()
    {
        logger.Info($"Media Creation > Mounting image...");
        context.Progress.Report(new MediaCreationStatus(
            0.2, Strings.Strings.CreatingBootImage, Strings.Strings.MountingImage)
        );

        var file = context.WorkingDirectory + @"\media\sources\boot.wim";
        var mountDir = context.MountDirectory;
        // Index 1 selects the first image in the WIM; its contents appear under MountDirectory for
        // the steps that follow.
        var arguments = "/Mount-Image /ImageFile:" + file + " /index:1 /MountDir:" + mountDir;

        var tool = new AdkToolExecutor("DISM", arguments);
        await tool.ExecuteAsync(context.CancelToken); 
    }
}

class DownloadDotNetRuntimeStep(MediaCreationContext context) : MediaCreationStep(context)
{
    public override async Task RunAsync()
    {
        logger.Info($"Media Creation > Downloading .NET Runtime...");
        var message = string.Format(Strings.Strings.Downloading, ".NET Runtime");
        context.Progress.Report(new MediaCreationStatus(
            0.3, Strings.Strings.CreatingBootImage, message)
        );

        var scriptFile = await GetInstallScriptAsync();

        var targetDir = Path.Combine(context.MountDirectory, "Program Files", "dotnet");
        // The install directory sits under "Program Files", which contains a space, so it is
        // quoted to stay one argument.
        var arguments = "-Architecture x64 -Channel 8.0 -Runtime aspnetcore " +
            "-InstallDir \"" + targetDir + "\"";

        var ps = new PowerShellScript(scriptFile, arguments);
        var result = await ps.ExecuteAsync(context.CancelToken);
        // A nonzero exit from the install script becomes a MediaCreatorException with the
        // localized download error.
        if (result.ExitCode != 0)
            throw new MediaCreatorException(string.Format(Strings.Strings.DownloadError, ".NET Runtime"));
    }

    private async Task<string> GetInstallScriptAsync() 
    {
        var resourceName = @"Scripts.dotnet-install.ps1";
        // The embedded script is written below the current directory so that PowerShell can run it
        // from a file path.
        var scriptFile = Environment.CurrentDirectory + @"\Scripts\dotnet-install.ps1";
        await AppUtils.CopyResourceFileAsync(resourceName, scriptFile, context.CancelToken);

        return scriptFile;
    }
}

class CopyProgramFilesStep(MediaCreationContext context) : MediaCreationStep(context)
{
    private string sevenZip = Environment.CurrentDirectory + @"\Tools\7zr.exe";
    /// <summary>
    /// Captured when the step object is built, which is in the MediaCreator constructor. It is the
    /// UI culture name, such as "en-US", and goes into both the registry and the GUI config.
    /// </summary>
    private string locale = System.Globalization.CultureInfo.CurrentUICulture.ToString();

    public override async Task RunAsync()
    {
        logger.Info($"Media Creation > Copying program files...");
        context.Progress.Report(new MediaCreationStatus(
            0.4, Strings.Strings.CreatingBootImage, Strings.Strings.CopyingProgramFiles)
        );

        // 7zr.exe must be written out first, because all three extractions below run it through
        // ExtractArchiveAsync.
        await Prepare7zTool();
        await ExtractWinPeFilesAsync();
        await ExtractGuiArchiveAsync();
        await ExtractServiceArchiveAsync();
    }

    private async Task Prepare7zTool()
    {
        await AppUtils.CopyResourceFileAsync("Tools.7zr.exe", sevenZip, context.CancelToken);
    }

    private async Task ExtractWinPeFilesAsync()
    {
        var winpeArchive = Environment.CurrentDirectory + @"\Resources\winpe.7z";
        var targetFolder = $@"{context.MountDirectory}\Startup";
        await ExtractArchiveAsync(winpeArchive, targetFolder);

        var archivedShellIni = targetFolder + @"\winpeshl.ini";
        var imageShellIni = context.MountDirectory + @"\Windows\System32\winpeshl.ini";
        // Overwrites the image's own winpeshl.ini with the copy from the archive, then removes the
        // one left in Startup.
        File.Move(archivedShellIni, imageShellIni, true);

        var appVer = AppUtils.GetAppVersion();
        var (buildDate, version) = (appVer.BuildDate, appVer.Version);

        var reg = new RegistryEditor("HKLM\\WinPE_Software", context.CancelToken);
        // The image's offline SOFTWARE hive is loaded under HKLM\WinPE_Software. The values below
        // are written between LoadAsync and UnloadAsync.
        await reg.LoadAsync(context.MountDirectory + @"\Windows\System32\config\SOFTWARE");
        await reg.AddAsync(@"ZENRATEC\HDP", "Locale", locale);
        await reg.AddAsync(@"ZENRATEC\HDP\BMR", "BuildDate",
            buildDate.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));
        await reg.AddAsync(@"ZENRATEC\HDP\BMR", "Version", $"{version.Major}.{version.Minor}.{version.Build}");
        await reg.UnloadAsync();
    }

    private async Task ExtractGuiArchiveAsync()
    {
        var guiArchive = Environment.CurrentDirectory + @"\Resources\gui.7z";
        var targetFolder = $@"{context.MountDirectory}\recoveryTimebackBMR";
        await ExtractArchiveAsync(guiArchive, targetFolder);

        // The anonymous type serializes as {"locale":"en-US"} for an en-US UI culture.
        var config = new { locale };
        var jsonContent = System.Text.Json.JsonSerializer.Serialize(config);
        logger.Info("GUI config: " + jsonContent);
        // The config goes into the recoverywinpe folder, not the gui target folder.
        var configFile = $@"{context.MountDirectory}\recoverywinpe\config.json";
        var configDir = Directory.GetParent(configFile);
        // The service archive is only extracted into recoverywinpe afterwards, so the folder may
        // not exist yet. Create does nothing if it already exists.
        configDir!.Create();
        await File.WriteAllTextAsync(configFile, jsonContent, context.CancelToken);
    }

    private async Task ExtractServiceArchiveAsync()
    {
        var serviceArchive = Environment.CurrentDirectory + @"\Resources\service.7z";
        var targetFolder = $@"{context.MountDirectory}\recoverywinpe";
        await ExtractArchiveAsync(serviceArchive, targetFolder);
    }

    private async Task ExtractArchiveAsync(string zipFile, string targetFolder)
    {
        logger.Info($"Extracting '{zipFile}' to {targetFolder}...");
        // "x" extracts with full paths, and -o takes the output folder with no space after it.
        // Both paths are quoted because they may contain spaces.
        var command = new Executor(sevenZip, $"x \"{zipFile}\" -o\"{targetFolder}\"");
        var result = await command.ExecuteAsync(context.CancelToken);
        logger.Info("7z output:\n" + result.Output);
        // Any nonzero exit becomes the generic MediaCreatorException, after the tool's output has
        // been logged.
        if (result.ExitCode != 0)
            throw new MediaCreatorException();
    }
}

class AddPackageStep(MediaCreationContext context) : MediaCreationStep(context)
{
    /// <summary>
    /// Each en-us language pack comes right after its base package.
    /// </summary>
    private Queue<string> packages = new([
        "WinPE-WMI.cab",
        "WinPE-NetFX.cab",

        "WinPE-Scripting.cab",
        @"en-us\WinPE-Scripting_en-us.cab",

        "WinPE-HTA.cab",
        @"en-us\WinPE-HTA_en-us.cab",

        "WinPE-PowerShell.cab",
        @"en-us\WinPE-PowerShell_en-us.cab",

        "WinPE-StorageWMI.cab",
        @"en-us\WinPE-StorageWMI_en-us.cab",

        "WinPE-FontSupport-KO-KR.cab",
        "WinPE-FontSupport-ZH-TW.cab",
    ]);

    private string? currentPackage;
    private double progressStep;
    /// <summary>
    /// Packages share the range 0.5 to 0.8. With the 12 entries above, progressStep is 0.3 / 12 =
    /// 0.025, and after the last package progress reaches 0.8, the value UnmountImageStep reports.
    /// </summary>
    private double progress = 0.5;

    public override async Task RunAsync()
    {
        logger.Info($"Media Creation > Adding packages...");
        // A null currentPackage means this is the first run, so progressStep is computed while the
        // queue is still full. On a retry the queue has shrunk, and the stored step is kept.
        if (currentPackage == null)
        {
            progressStep = 0.3 / packages.Count;
        }
        else
        {
            // Retry path: the package that was being added when the step threw is added again
            // before the queue continues.
            await AddPackage(currentPackage);
        }

        while (packages.TryDequeue(out currentPackage))
        {
            await AddPackage(currentPackage);
        }
    }

    private async Task AddPackage(string name)
    {
        logger.Info("Adding package: " + name);

        var info = string.Format(Strings.Strings.AddingPackage, Path.GetFileName(name));
        context.Progress.Report(new MediaCreationStatus(
            progress, Strings.Strings.CreatingBootImage, info)
        );

        // Names with an en-us\ prefix resolve to the language subfolder of WinPE_OCs.
        var packageFile = AdkDirectory.PeRoot + @"\amd64\WinPE_OCs\" + name;
        var arguments = $"/Add-Package /Image:{context.MountDirectory} /PackagePath:\"{packageFile}\"";
        var addPackageCommand = new AdkToolExecutor("DISM", arguments);
        await addPackageCommand.ExecuteAsync(context.CancelToken);

        // Progress advances only after the command returns, so a retried package reports the same
        // fraction it did before.
        progress += progressStep;
    }
}

class UnmountImageStep(MediaCreationContext context) : MediaCreationStep(context)
{
    public override async Task RunAsync()
    {
        logger.Info($"Media Creation > Unmounting image...");
        context.Progress.Report(new MediaCreationStatus(
            0.8, Strings.Strings.CreatingBootImage, Strings.Strings.UnmountingImage)
        );

        // /commit saves every change made to the mounted image back into boot.wim, so this must
        // come after all steps that edit MountDirectory.
        var arguments = "/Unmount-Image /MountDir:" + context.MountDirectory + " /commit";
        var dism = new AdkToolExecutor("DISM", arguments);
        await dism.ExecuteAsync(context.CancelToken);
    }
}

class MakeMediaStep(MediaCreationContext context) : MediaCreationStep(context)
{
    public override async Task RunAsync()
    {
        // Any type other than Usb produces an ISO.
        if (context.Type == MediaCreationType.Usb)
        {
            var usbMediaHelper = new UsbMediaHelper(context);
            await usbMediaHelper.MakeUsbAsync();
        }
        else
        {
            var isoMediaHelper = new IsoMediaHelper(context);
            await isoMediaHelper.MakeIsoAsync();
        }
    }
}

class UsbMediaHelper
{
    private MediaCreationContext context;
    private ILogger logger;
    /// <summary>
    /// Chosen in the constructor, before formatting, because both the partition commands and xcopy
    /// use it.
    /// </summary>
    private char driveLetter;

    public UsbMediaHelper(MediaCreationContext context)
    {
        this.context = context;
        this.logger = LogManager.GetLogger();
        this.driveLetter = GetDriveLetter(context.UsbDrive);
    }

    public async Task MakeUsbAsync()
    {
        context.Progress.Report(new MediaCreationStatus(
            0.9, Strings.Strings.CreatingBootImage, Strings.Strings.CreatingUsbBootDrive)
        );

        await FormatUsbAsync();
        await CopyFilesAsync();
    }

    private static char GetDriveLetter(UsbDrive usbDrive) 
    {
        // A drive letter already recorded for the drive wins; only its first character is used.
        if (!string.IsNullOrEmpty(usbDrive.DriveLetter))
            return usbDrive.DriveLetter[0];

        var takenLetters = DriveInfo.GetDrives()
            .Select(x => x.Name.ToUpper()[0]).ToHashSet();
        // C is never picked. With drives C: and D: present, the first loop returns 'E'; A and B
        // are tried only if D through Z are all taken.
        for (char c = 'D'; c <= 'Z'; c++) 
        {
            if (!takenLetters.Contains(c))
                return c;
        }
        
        for (char c = 'A'; c <= 'B'; c++) 
        {
            if (!takenLetters.Contains(c))
                return c;
        }

        throw new MediaCreatorException(Strings.Strings.NoAvailableDriveLetter);
    }

    private async Task FormatUsbAsync()
    {
        logger.Info($"Media Creation > Formatting USB drive...");

        var diskIndex = context.UsbDrive.DiskIndex;
        // Wipes every partition on the disk, creates one 1 GB partition, gives partition 1 the
        // chosen letter and formats it FAT32. Each command uses what the previous one set up:
        // Format-Volume needs the letter, and Set-Partition needs the new partition.
        var ps = new PowerShell(
            $"Get-Partition -DiskNumber {diskIndex} | Remove-Partition -Confirm:$false",
            $"New-Partition -DiskNumber {diskIndex} -Size 1GB",
            $"Get-Partition -DiskNumber {diskIndex} -PartitionNumber 1" +
                $" | Set-Partition -NewDriveLetter {driveLetter}",
            $"Format-Volume -DriveLetter {driveLetter} -FileSystem FAT32" +
                " -NewFileSystemLabel 'ZENRATEC Media' -Force");

        await ps.ExecuteAsync(context.CancelToken);
    }

    private async Task CopyFilesAsync()
    {
        logger.Info($"Media Creation > Copying WinPE files to the USB drive...");

        var sourceDir = context.WorkingDirectory;
        // /s and /e copy subfolders including empty ones, /h includes hidden and system files, /i
        // treats the destination as a folder, /y skips overwrite prompts and /f lists full paths.
        var arguments = $@"{sourceDir}\media\*.* {driveLetter}: /s /e /f /y /i /h";

        var xcopy = new Executor("xcopy", arguments);
        var result = await xcopy.ExecuteAsync(context.CancelToken);
        if (result.ExitCode != 0) 
        {
            // xcopy's own output is logged before the localized error is raised.
            logger.Error(result.Output);
            throw new MediaCreatorException(Strings.Strings.UsbCopyError);
        }
    } 
}
