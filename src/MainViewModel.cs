/*
 * Drives a window that builds recovery media either on a USB drive or as an ISO file in a chosen
 * folder. The Next button's state is recomputed whenever the media type or its target changes.
 * CreateMedia first makes sure Windows ADK and Windows PE are installed, downloading and running
 * their installers if needed. For USB it then confirms formatting, and it runs a MediaCreator in a
 * retry loop whose progress reports fill the status panel. One CancellationTokenSource, replaced
 * at the start of each run, is shared by the downloader, the installers, the media creator and the
 * Cancel command. Showing or hiding the status panel resets the status fields and starts or stops
 * the elapsed timer.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Zenratec.Hdp.Timeback.Recovery.GUI.Resources.Strings;
using Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

namespace Zenratec.Hdp.Timeback.Recovery.GUI
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Filled by RefreshUsbDrives with only the drives that pass its size filter.
        /// </summary>
        public ObservableCollection<UsbDrive> UsbDrives { get; } = [];
        [ObservableProperty] bool isMediaSelectionPanelEnabled = true;
        [ObservableProperty] bool isUsbChecked = true;
        [ObservableProperty] bool isIsoChecked;
        [ObservableProperty] UsbDrive? selectedUsbDrive;
        [ObservableProperty] string? isoSaveFolder;
        /// <summary>
        /// Setting this is how a run's display starts and stops, because its change handler resets
        /// the texts, progress and timer.
        /// </summary>
        [ObservableProperty] Visibility statusPanelVisibility = Visibility.Hidden;
        [ObservableProperty] string? phaseText;
        [ObservableProperty] string? statusText;
        [ObservableProperty] double progressValue;
        [ObservableProperty] string? elapsedTime;
        [ObservableProperty] bool isNextButtonEnabled;
        [ObservableProperty] bool isCancelButtonEnabled = true;

        ILogger logger = LogManager.GetLogger();
        ElapsedTimer elapsedTimer = new();
        /// <summary>
        /// Replaced at the start of each CreateMedia, so a source canceled during an earlier run is
        /// not handed to the next one.
        /// </summary>
        CancellationTokenSource cts = new();

        // Constructor.
        public MainViewModel()
        {
            // Subscribed before anything can start the timer, so the first tick already updates
            // ElapsedTime.
            elapsedTimer.Tick += OnTimerTick;
            // Fills the drive list and preselects the first drive, so Next can be enabled as soon
            // as the window opens.
            RefreshUsbDrives();
        }

        partial void OnIsUsbCheckedChanged(bool value) => EnableNextButton();

        partial void OnIsIsoCheckedChanged(bool value) => EnableNextButton();

        partial void OnSelectedUsbDriveChanged(UsbDrive? value) => EnableNextButton();

        partial void OnIsoSaveFolderChanged(string? value) => EnableNextButton();

        /// <summary>
        /// For example, with USB checked and no drive selected this is false. With ISO checked and
        /// a folder chosen it is true. Each of the four change handlers calls this, so the result
        /// always reflects the latest pair of choice and target.
        /// </summary>
        void EnableNextButton() => IsNextButtonEnabled = (IsUsbChecked && SelectedUsbDrive != null) ||
                (IsIsoChecked && !string.IsNullOrEmpty(IsoSaveFolder));

        /// <summary>
        /// For example, 75 seconds gives "01:15", and 3725 seconds (TotalHours about 1.03) gives
        /// "01:02:05".
        /// </summary>
        void OnTimerTick(object? sender, TimeSpan elapsedTime) => ElapsedTime = elapsedTime.TotalHours < 1 ?
                elapsedTime.ToString(@"mm\:ss") : elapsedTime.ToString(@"hh\:mm\:ss");

        /// <summary>
        /// Called through Progress&lt;T&gt;, which posts reports to the synchronization context
        /// captured when CreateMediaAsync built it.
        /// </summary>
        void OnProgressUpdated(MediaCreationStatus status)
        {
            // Late reports that arrive after a cancel request are dropped, so they cannot
            // overwrite the shutdown and cleanup texts.
            if (cts.IsCancellationRequested)
            {
                return;
            }

            ProgressValue = status.Progress;
            PhaseText = status.Phase;
            StatusText = status.Status;
        }

        [RelayCommand]
        void RefreshUsbDrives()
        {
            // Clearing the selection first keeps it from pointing at a drive that is no longer
            // listed. It also disables Next until a new drive is chosen.
            SelectedUsbDrive = null;
            UsbDrives.Clear();

            foreach (var drive in DiskUtils.GetUsbDrives())
            {
                // The test is strictly greater than 1073741824 (2^30), so a drive reporting
                // exactly that size is left out.
                if (drive.Size > 1073741824)
                {
                    UsbDrives.Add(drive);
                }
            }

            // With an empty list the selection stays null, so Next stays disabled while USB is
            // checked.
            if (UsbDrives.Count > 0)
            {
                SelectedUsbDrive = UsbDrives[0];
            }
        }

        [RelayCommand]
        void SelectIsoSaveFolder()
        {
            var dialog = new OpenFolderDialog { InitialDirectory = Environment.CurrentDirectory };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var folderName = dialog.FolderName;
            // GetPathRoot reduces the chosen folder to its drive root, for example "D:\Backups"
            // becomes "D:\".
            var drive = new DriveInfo(Path.GetPathRoot(folderName));
            // AvailableFreeSpace is in bytes, so at least 1 GiB must be free. Otherwise the
            // previous IsoSaveFolder is kept.
            if (drive.AvailableFreeSpace < 1073741824L)
            {
                MessageBoxWindow.Show(new MessageBoxStyle()
                {
                    Icon = MessageBoxIcon.Error,
                    Message = Strings.IsoSaveFolderInsufficientSpace,
                    Button1 = new MessageBoxButtonStyle(Strings.OK)
                });

                return;
            }

            IsoSaveFolder = folderName;
        }

        [RelayCommand]
        async Task Cancel()
        {
            // The app exits without asking when no run is showing, or when progress has reached
            // exactly 1, which marks completion.
            if (StatusPanelVisibility != Visibility.Visible || ProgressValue == 1)
            {
                App.Current.Shutdown();
            }
            else
            {
                // No is the default button, and only Button2 (Yes) goes on to cancel.
                if (MessageBoxWindow.Show(new MessageBoxStyle()
                {
                    Icon = MessageBoxIcon.Information,
                    Message = Strings.CancelConfirmation,
                    Button1 = new MessageBoxButtonStyle(Strings.No, true),
                    Button2 = new MessageBoxButtonStyle(Strings.Yes)
                }) != MessageBoxResult.Button2)
                {
                    return;
                }

                // The button is disabled while cancellation proceeds. The retry loop in
                // CreateMediaAsync enables it again.
                IsCancelButtonEnabled = false;
                await cts.CancelAsync();
            }
        }

        [RelayCommand]
        async Task CreateMedia()
        {
            cts = new CancellationTokenSource();
            // Hiding the panel resets the leftovers of a previous run and re-enables the selection
            // panel.
            StatusPanelVisibility = Visibility.Hidden;
            if (!await EnsureAdkAsync())
            {
                return;
            }

            // Any state other than USB checked is treated as ISO.
            var type = IsUsbChecked ? MediaCreationType.Usb : MediaCreationType.Iso;
            if (type == MediaCreationType.Usb && !ConfirmFormatUsb())
            {
                return;
            }

            // We create the media.
            StatusPanelVisibility = Visibility.Visible;
            // On success this returns normally, and the completion message follows. On cancel or
            // give-up, cleanup and shutdown happen inside it.
            await CreateMediaAsync(type);
            ShowCompleteMessage(type);
        }

        // Ensures the recovery media prerequisites are met.
        async Task<bool> EnsureAdkAsync()
        {
            // The finally block runs on every path, including success. CreateMedia then shows the
            // panel again, and that change resets the counters and starts the timer.
            try
            {
                return await EnsureAdkAsyncCore();
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation here comes from the token, or from an installer that exited without
                // completing the install (the checks after each installer). It is only logged.
                logger.Info(ex.Message);
                return false;
            }
            catch (AdkDownloaderException)
            {
                MessageBoxWindow.Show(new MessageBoxStyle()
                {
                    Icon = MessageBoxIcon.Error,
                    Message = string.Format(Strings.DownloadError, "Windows ADK"),
                    Button1 = new MessageBoxButtonStyle(Strings.Close)
                });

                return false;
            }
            finally
            {
                StatusPanelVisibility = Visibility.Hidden;
                IsCancelButtonEnabled = true;
            }
        }

        async Task<bool> EnsureAdkAsyncCore()
        {
            var adkChecker = new AdkStatusChecker();
            var adkDownloader = new AdkDownloader(cts.Token);
            // Both statuses are read once up front, and each is queried again after its installer
            // has run.
            var isAdkInstalled = adkChecker.GetAdkStatus();
            var isPeInstalled = adkChecker.GetPeStatus();

            logger.Info($"Initial status: ADK={isAdkInstalled}; PE={isPeInstalled}.");
            if (isAdkInstalled && isPeInstalled)
            {
                return true;
            }

            // Continue is the default button. Any result other than Button2 stops without
            // installing anything.
            if (MessageBoxWindow.Show(new MessageBoxStyle()
            {
                Icon = MessageBoxIcon.Information,
                Title = Strings.DownloadAdkTitle,
                Message = Strings.DownloadAdkMessage,
                Button1 = new MessageBoxButtonStyle(Strings.Cancel),
                Button2 = new MessageBoxButtonStyle(Strings.Continue, true)
            }) != MessageBoxResult.Button2)
            {
                return false;
            }

            StatusPanelVisibility = Visibility.Visible;
            if (!isAdkInstalled)
            {
                logger.Info("Downloading Windows ADK...");
                PhaseText = string.Format(Strings.Downloading, Strings.WinADK);
                // Progress is set by hand as a coarse marker: 0 for the ADK step and 0.5 for the
                // PE step.
                ProgressValue = 0;
                var windowsKitPath = await adkDownloader.DownloadAdkAsync();

                logger.Info("Installing Windows ADK...");
                PhaseText = string.Format(Strings.Installing, Strings.WinADK);
                // The downloaded installer is launched, and the wait for it to exit honors the
                // shared token.
                using var adkInstaller = Process.Start(windowsKitPath);
                await adkInstaller!.WaitForExitAsync(cts.Token);
            }

            // This runs even when ADK was already installed. If the installer exited without
            // installing, the OperationCanceledException is caught in EnsureAdkAsync, which
            // returns false.
            if (!adkChecker.GetAdkStatus())
            {
                throw new OperationCanceledException("Canceled WinADK install.");
            }

            if (!isPeInstalled)
            {
                logger.Info("Downloading Windows PE...");
                PhaseText = string.Format(Strings.Downloading, Strings.WinPE);
                ProgressValue = 0.5;
                var winPePath = await adkDownloader.DownloadPeAsync();

                logger.Info("Installing Windows PE...");
                PhaseText = string.Format(Strings.Installing, Strings.WinPE);
                using var peInstaller = Process.Start(winPePath);
                await peInstaller!.WaitForExitAsync(cts.Token);
            }

            if (!adkChecker.GetPeStatus())
            {
                throw new OperationCanceledException("Canceled WinPE install.");
            }

            return true;
        }

        bool ConfirmFormatUsb()
        {
            // True only when the user picks Continue.
            return MessageBoxWindow.Show(new MessageBoxStyle()
            {
                Icon = MessageBoxIcon.Warning,
                Message = Strings.FormatUsbConfirmation,
                Button1 = new MessageBoxButtonStyle(Strings.Cancel),
                Button2 = new MessageBoxButtonStyle(Strings.Continue, true)
            }) == MessageBoxResult.Button2;
        }

        async Task CreateMediaAsync(MediaCreationType type)
        {
            // The context carries the target type, a progress reporter that updates this view
            // model, and the shared cancellation token.
            var context = new MediaCreationContext
            {
                Type = type,
                Progress = new Progress<MediaCreationStatus>(OnProgressUpdated),
                CancelToken = cts.Token
            };

            // Only the field for the chosen type is set.
            if (type == MediaCreationType.Usb)
            {
                context.UsbDrive = SelectedUsbDrive;
            }
            else
            {
                context.IsoSaveFolder = IsoSaveFolder;
            }

            // The same creator is reused for every retry and for the final cleanup.
            var mediaCreator = new MediaCreator(context);

            // Note: We retry media creation on error.
            while (true)
            {
                try
                {
                    // Canceling may disable cancel button, so we re-enable it.
                    IsCancelButtonEnabled = true;
                    // When this completes, the return after the try statement skips cleanup and
                    // shutdown entirely.
                    await mediaCreator.CreateMediaAsync();
                }
                catch (OperationCanceledException)
                {
                    logger.Info("Canceled media creation.");
                    break;
                }
                catch (Exception ex)
                {
                    logger.Error(ex.ToString());
                    // The timer is stopped for the duration of the error dialog and resumed
                    // afterward. The Cancel button stays disabled while the dialog is open.
                    IsCancelButtonEnabled = false;
                    elapsedTimer.Stop();
                    // Only a MediaCreatorException shows its own message; any other exception
                    // shows generic text, and its details go only to the log.
                    var message = ex is MediaCreatorException ? ex.Message : Strings.UnexpectedError;
                    var result = MessageBoxWindow.Show(new MessageBoxStyle()
                    {
                        Icon = MessageBoxIcon.Error,
                        Message = message,
                        Button1 = new MessageBoxButtonStyle(Strings.Close),
                        Button2 = new MessageBoxButtonStyle(Strings.Retry)
                    });

                    elapsedTimer.Resume();
                    // Any choice other than Retry leaves the loop and goes on to cleanup.
                    if (result != MessageBoxResult.Button2)
                    {
                        break;
                    }

                    continue;
                }

                return;
            }

            // Note: We clean up when canceled or when giving up after an error.
            ProgressValue = 0;
            PhaseText = Strings.ShuttingDown;
            StatusText = Strings.CleaningUp;
            await mediaCreator.CleanUpAsync();
            // The app exits after cleanup instead of returning to the selection panel.
            App.Current.Shutdown();
        }

        void ShowCompleteMessage(MediaCreationType type)
        {
            var title = type == MediaCreationType.Usb ? Strings.UsbCompleteTitle : Strings.IsoCompleteTitle;
            var message = type == MediaCreationType.Usb ? Strings.UsbCompleteMessage : Strings.IsoCompleteMessage;
            // The app shuts down only when the dialog returns Button1.
            if (MessageBoxWindow.Show(new MessageBoxStyle()
            {
                Icon = MessageBoxIcon.Information,
                Title = title,
                Message = message,
                Button1 = new MessageBoxButtonStyle(Strings.Close, true)
            }) == MessageBoxResult.Button1)
            {
                App.Current.Shutdown();
            }
        }

        partial void OnStatusPanelVisibilityChanged(Visibility oldValue, Visibility newValue)
        {
            // Returning early on equal values keeps a repeated set from resetting the texts and
            // timer.
            if (oldValue == newValue)
            {
                return;
            }

            PhaseText = null;
            StatusText = null;
            ProgressValue = 0;
            // "00:00" matches the mm:ss form that OnTimerTick uses under one hour.
            ElapsedTime = "00:00";
            if (newValue == Visibility.Visible)
            {
                IsMediaSelectionPanelEnabled = false;
                elapsedTimer.Start();
            }
            else
            {
                IsMediaSelectionPanelEnabled = true;
                elapsedTimer.Stop();
            }
        }

        partial void OnProgressValueChanged(double value)
        {
            // Progress equal to exactly 1 marks completion. The selection panel is re-enabled, the
            // timer is stopped, and the token source is disposed. The next CreateMedia replaces
            // that source.
            if (value == 1)
            {
                IsMediaSelectionPanelEnabled = true;
                elapsedTimer.Stop();
                cts.Dispose();
            }
        }
    }
}
