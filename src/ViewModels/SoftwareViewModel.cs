/*
 * Presents one software item as a row. It compares the locally installed version with the latest
 * published one to pick a status text, colour, icon and sync tooltip, and starts syncs through the
 * nested Update command. Display values are cached in nullable fields and computed on first read.
 * Refresh clears and recomputes them after a sync finishes or a syncer reports a state change.
 * Progress events feed the percentage and indeterminate flags, and release notes open either a
 * link or an in-app panel through callbacks from the owner.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Valdefen.TalbeNo.Core;
using Valdefen.TalbeNo.Core.Sync;
using MahApps.Metro.IconPacks;

namespace Valdefen.TalbeNo.ViewModels
{
    internal class SoftwareViewModel : BaseViewModel
    {
        public Valdefen.TalbeNo.Core.Software Software { get; }
        public SoftwareViewModel(Valdefen.TalbeNo.Core.Software software,Action<bool> releaseNotesViewVisible, Action<ReleaseNotesViewModel> propertySetter)
        {
            Software = software;

            // A sync already under way for this item reports its progress to this row as well.
            var current_syncer = Valdefen.TalbeNo.Core.Sync.Syncer.CurrentSyncer(Software);
            if (current_syncer != null)
            {
                current_syncer.ProgressUpdated += OnProgressUpdated;
            }

            // Update keeps this view model so it can subscribe to progress and call Refresh after
            // a sync.
            UpdateCommand = new Update(this);

            // Packages and plugins open their notes link through Process.Start. Catalogues and
            // presets fetch notes from storage and pass a new panel model to propertySetter before
            // making it visible, so the panel has content when it is shown.
            ReleaseNotesClicked = new TalbeNoViewModel.BaseCommand(() =>
            {
                switch (Software.Type)
                {
                    case SoftwareType.Package:
                    case SoftwareType.Plugin:
                        System.Diagnostics.Process.Start(Software.ReleaseNotesLink);
                        break;
                    case SoftwareType.Catalogue:
                    case SoftwareType.Preset:
                        try
                        {
                            var release_notes = Valdefen.TalbeNo.Core.Blob.ReleaseNotes(Software);
                            propertySetter(new ReleaseNotesViewModel(release_notes,Software.Name));
                            releaseNotesViewVisible(true);
                        }
                        catch (Exception)
                        {
                            // Storage could not be reached; the panel stays closed.
                        }
                        break;
                    default:
                        return;
                }
            });

            // Types outside these four leave HasReleaseNotes false. For catalogues and presets the
            // storage query runs during construction, and its exceptions propagate to whoever
            // builds this view model.
            switch (Software.Type)
            {
                case SoftwareType.Package:
                case SoftwareType.Plugin:
                    HasReleaseNotes = !string.IsNullOrEmpty(Software.ReleaseNotesLink);
                    break;
                case SoftwareType.Catalogue:
                case SoftwareType.Preset:
                    HasReleaseNotes = Valdefen.TalbeNo.Core.Blob.ReleaseNotes(Software).Any();
                    break;
            }
           
        }
        public ICommand ReleaseNotesClicked { get; set; }

        /// <summary>
        /// Last status seen from the syncer; it stays null until the first event.
        /// </summary>
        private SyncProgress.ProgressStatus? _progress;
        private void OnProgressUpdated(object sender, ProgressEventArgs e)
        {
            var progress = e.Progress;
            // A NaN value is treated as indeterminate and shows 0; a missing value shows 0 and is
            // determinate. For example, 0.42 gives a percentage of 0.42 and a determinate bar.
            ProgressPercentage = progress.Progress.HasValue && !double.IsNaN(progress.Progress.Value) ? progress.Progress.GetValueOrDefault() : 0;
            ProgressIndeterminate = progress.Progress.HasValue && double.IsNaN(progress.Progress.Value) ;
            // Percentage updates on every event, but the status work below runs only when the
            // status differs from the last one, so a run of Sync events raises CanExecuteChanged
            // once.
            if (_progress == progress.Status) return;

            _progress = progress.Status;
            // After a state change the installed version may differ, so cached display values are
            // rebuilt and the command rechecks whether a syncer is still active.
            if (_progress == SyncProgress.ProgressStatus.StateChange)
            {
                Refresh();
                UpdateCommand.RaiseCanExecuteChanged();
            }
            if (_progress == SyncProgress.ProgressStatus.Sync)
                UpdateCommand.RaiseCanExecuteChanged();
        }



        /// <summary>
        /// Packages and plugins read a registry record keyed by software name; catalogues and
        /// presets ask the Software object. Any other type throws. A null result is treated
        /// elsewhere as nothing installed.
        /// </summary>
        private Version GetLocalVersion()
        {
            switch (Type)
            {
                case SoftwareType.Package:
                case SoftwareType.Plugin:
                    return RegistryRecord.GetRegistryRecordVersion(Software.SoftwareName);
                case SoftwareType.Catalogue:
                    return Software.GetLocalCatalogueVersion();
                case SoftwareType.Preset:
                    return Software.GetPresetVersion();
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Clearing every cache first matters for two reasons. The Determine methods then read
        /// InstalledVersion and LatestVersion fresh, because those refill lazily from the cleared
        /// fields. Each setter also compares against null, so it raises PropertyChanged for any
        /// non-null result even if the text is unchanged.
        /// </summary>
        private void Refresh()
        {
            _latestVersion = null;
            _status = null;
            _syncButtonTooltip = null;
            _statusColor = null;
            _installedVersion = null;
            _iconType = null;

            Status = DetermineStatusMessage();
            SyncButtonTooltip = DetermineSyncMessage();
            StatusColor = DetermineStatusColor();
            InstalledVersion = GetLocalVersion();
            IconType = DetermineIconType();

        }

        public string Name => Software.Name;
        public SoftwareType Type => Software.Type;

        private Version _latestVersion;

        /// <summary>
        /// Fetched on first read and kept until Refresh. A null result is not cached, so every read
        /// retries the fetch while it stays null.
        /// </summary>
        public Version LatestVersion => _latestVersion ?? (_latestVersion = Valdefen.TalbeNo.Core.Blob.GetPackageVersion(Software));


        /// <summary>
        /// Decoded on every read; nothing is cached.
        /// </summary>
        public BitmapImage BitmapImage => ImageHelper.DecodeImage(Software);

        private string _status;

        public string Status
        {
            // The first read computes the value without raising PropertyChanged; the setter raises
            // it only when the text changes.
            get => _status ?? (_status = DetermineStatusMessage());
            set
            {
                if (string.Equals(_status, value)) return;
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        private string _syncButtonTooltip;

        public string SyncButtonTooltip
        {
            get => _syncButtonTooltip ?? (_syncButtonTooltip = DetermineSyncMessage());
            set
            {
                if (string.Equals(_syncButtonTooltip, value)) return;
                _syncButtonTooltip = value;
                OnPropertyChanged(nameof(SyncButtonTooltip));
            }
        }

        private SolidColorBrush _statusColor;
        public SolidColorBrush StatusColor
        {
            get => _statusColor ?? (_statusColor = DetermineStatusColor());
            set
            {
                // Brushes are compared by reference, and each Determine call builds a new one, so
                // a refresh always notifies.
                if (_statusColor == value) return;
                _statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }

        /// <summary>
        /// The checks run in order: unknown latest gives transparent, nothing installed gives
        /// orange, newer than published gives cornflower blue, equal gives green, and older gives
        /// orange-red. For example, installed 1.2 against latest 1.3 gives orange-red.
        /// </summary>
        private SolidColorBrush DetermineStatusColor()
        {
            var latest_version = LatestVersion;
            if (latest_version is null)
                return new SolidColorBrush(Colors.Transparent);

            if (InstalledVersion is null)
                return new SolidColorBrush(Colors.Orange);

            if (InstalledVersion > latest_version)
                return new SolidColorBrush(Colors.CornflowerBlue);

            if (InstalledVersion == latest_version)
                return new SolidColorBrush(Colors.ForestGreen);

            return new SolidColorBrush(Colors.OrangeRed);
        }

        /// <summary>
        /// Installed is checked first, so with no local version the text reads "Not installed." or
        /// "Not synced." even if the latest version is unknown. Version compares component by
        /// component, so installed 1.2 against latest 1.2.0 counts as older (build -1 against 0)
        /// and reads "Update required."
        /// </summary>
        private string DetermineStatusMessage()
        {
            if (InstalledVersion is null)
            {
                switch (Software.Type)
                {
                    case SoftwareType.Package:
                    case SoftwareType.Plugin:
                        return "Not installed.";
                    default: 
                        return "Not synced.";
                }
            }

            var latest_version = LatestVersion;
            if (latest_version is null)
                return "Error, cannot locate package.";

            if (InstalledVersion > latest_version)
                return "Beta release.";

            if (InstalledVersion == latest_version)
                return "Up to date.";

            return "Update required.";
        }

        /// <summary>
        /// The tooltip is empty when the latest version is unknown. Version's == compares values,
        /// so equal versions offer a reinstall or resync. Every other case, including a newer
        /// installed beta or nothing installed, offers the latest version, for example "Install
        /// version 2.1.0."
        /// </summary>
        private string DetermineSyncMessage()
        {
            var latest_version = LatestVersion;
            if (latest_version is null)
                return string.Empty;

            if (InstalledVersion == latest_version)
            {
                switch (Software.Type)
                {
                    case SoftwareType.Package:
                    case SoftwareType.Plugin:
                        return "Re-install.";
                    default:
                        return "Re-sync.";
                }

            }


            switch (Software.Type)
            {
                case SoftwareType.Package:
                case SoftwareType.Plugin:
                    return $"Install version {latest_version}.";
                default:
                    return $"Sync to version {latest_version}.";
            }
         

        }

        private Version _installedVersion;
        public Version InstalledVersion
        {
            // Unlike the other lazy getters, this one assigns through the setter, so the first
            // read raises PropertyChanged. A null local version stays uncached and is looked up
            // again on every read.
            get => _installedVersion ?? (InstalledVersion = GetLocalVersion());
            set
            {
                if (_installedVersion == value) return;
                _installedVersion = value;
                OnPropertyChanged(nameof(InstalledVersion));
            }
        }

        private double _progressPercentage;
        public double ProgressPercentage
        {
            get => _progressPercentage;

            set
            {
                // Changes smaller than 0.1 are dropped: 0.30 to 0.35 raises nothing, while 0.30 to
                // 0.45 does.
                if (Math.Abs(_progressPercentage - value) < 0.1) return;
                _progressPercentage = value;
                OnPropertyChanged(nameof(ProgressPercentage));
            }
        }

        private bool _progressIndeterminate;
        public bool ProgressIndeterminate
        {
            get => _progressIndeterminate;
            set
            {
                if (_progressIndeterminate == value) return;
                _progressIndeterminate = value;
                OnPropertyChanged(nameof(ProgressIndeterminate));
            }
        }

        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        private bool _hasReleaseNotes;
        public bool HasReleaseNotes
        {
            get => _hasReleaseNotes;
            set
            {
                if (_hasReleaseNotes == value) return;
                _hasReleaseNotes = value;
                OnPropertyChanged(nameof(HasReleaseNotes));
            }
        }

        public Update UpdateCommand { get; }

        /// <summary>
        /// CanExecute asks the syncer registry on every call. The view learns of changes only
        /// through RaiseCanExecuteChanged, which OnProgressUpdated calls on state and sync status
        /// changes.
        /// </summary>
        public class Update : ICommand
        {
            private readonly SoftwareViewModel _softwareViewModel;
            /// <summary>
            /// The empty delegate lets RaiseCanExecuteChanged invoke the event without a null
            /// check.
            /// </summary>
            public event EventHandler CanExecuteChanged = delegate { };

            public Update(SoftwareViewModel softwareViewModel)
            {
                _softwareViewModel = softwareViewModel;
            }

            public bool CanExecute(object parameter)
            {
                return Valdefen.TalbeNo.Core.Sync.Syncer.CurrentSyncer(_softwareViewModel.Software) == null;
            }

            /// <summary>
            /// Reuses a running syncer or creates one, subscribes the row to its progress, awaits
            /// the sync, then refreshes. Any exception, including one thrown after the await, ends
            /// in the catch below.
            /// </summary>
            public async void Execute(object parameter)
            {
                try
                {
                    var sync = Valdefen.TalbeNo.Core.Sync.Syncer.CurrentSyncer(_softwareViewModel.Software) ??
                               Valdefen.TalbeNo.Core.Sync.Syncer.CreateSyncer(_softwareViewModel.Software);
                    // CreateSyncer can give null, and then nothing starts.
                    if (sync == null)
                        return;
                    sync.ProgressUpdated += _softwareViewModel.OnProgressUpdated;
                    await sync.Sync();
                    // Runs after the await, so caches are rebuilt from the installed version left
                    // by the sync.
                    _softwareViewModel.Refresh();
                }
                catch (Exception)
                {
                    // Storage could not be reached; the row stays as it was for another try.
                }
            }

            public void RaiseCanExecuteChanged()
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        private PackIconOcticonsKind? _iconType;
        public PackIconOcticonsKind IconType
        {
            get
            {
                // The nullable field separates "not yet computed" from the enum's zero value.
                if (_iconType.HasValue)
                    return _iconType.Value;
                _iconType = DetermineIconType();
                return _iconType.Value;
            }
            set
            {
                if (_iconType == value) return;
                _iconType = value;
                OnPropertyChanged(nameof(IconType));
            }
        }

        /// <summary>
        /// Fixed by type alone: packages and plugins get one icon, and every other type gets
        /// another.
        /// </summary>
        public PackIconOcticonsKind SyncIconType
        {
            get
            {
                switch (Software.Type)
                {
                    case SoftwareType.Package:
                    case SoftwareType.Plugin:
                        return (PackIconOcticonsKind)42;
                    default:
                        return (PackIconOcticonsKind)179;
                }
            }
        }

        /// <summary>
        /// Follows DetermineStatusColor's order of checks; newer than published and up to date
        /// share one icon.
        /// </summary>
        private PackIconOcticonsKind DetermineIconType()
        {
            var latest_version = LatestVersion;
            if (latest_version is null)
                return (PackIconOcticonsKind)203;

            if (InstalledVersion is null)
                return (PackIconOcticonsKind)91;

            if (InstalledVersion > latest_version)
                return (PackIconOcticonsKind)198;

            if (InstalledVersion == latest_version)
                return (PackIconOcticonsKind)198;

            return (PackIconOcticonsKind)1;
        }
    }
}
