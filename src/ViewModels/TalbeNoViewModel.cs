/*
 * View model for a small tray-style window that lists available software packages, manages a
 * license key and offers a self-update. RefreshView is the central cycle: it loads the stored key
 * and license, fetches the package list, checks for an update, then re-arms a four-hour timer that
 * calls RefreshView again. Background work runs through Task.Run, and the property setters raise
 * change notifications, sometimes from pool threads. The editable LicenseKey is kept apart from
 * StoredLicenseKey, and only ChangeKey copies one into the other.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Valdefen.TalbeNo.Core;

namespace Valdefen.TalbeNo.ViewModels
{
    internal class TalbeNoViewModel : BaseViewModel
    {
        private Timer _timer;
        private readonly object _timerLock = new object();
        
        public ICommand InstallUpdate { get; }

        private bool _releaseNotesVisible;

        public bool ReleaseNotesVisible
        {
            get => _releaseNotesVisible;
            set
            {
                if (_releaseNotesVisible == value) return;
                _releaseNotesVisible = value;
                OnPropertyChanged(nameof(ReleaseNotesVisible));
            }
        }

        /// <summary>
        /// Replaces any existing timer so only one periodic refresh is pending; the lock matters
        /// because RefreshView and RefreshPackages finish on pool threads and may call this
        /// concurrently. Since each refresh ends here, the four hours count from the last refresh,
        /// manual or timed.
        /// </summary>
        private void ResetTimer()
        {
            lock (_timerLock)
            {
                _timer?.Stop();
                _timer?.Close();
                _timer?.Dispose();
                _timer = new Timer(TimeSpan.FromHours(4).TotalMilliseconds);
                // System.Timers.Timer raises Elapsed on a pool thread, and RefreshView itself
                // calls ResetTimer, so each tick replaces the timer that fired it.
                _timer.Elapsed += (sender, args) =>
                {
                    RefreshView();
                };
                _timer.Start();
            }
        }
        
        public TalbeNoViewModel()
        {
            Blob.ReleaseNote.CleanUp();
            
            ShowReleaseNotes = new BaseCommand(() =>
            {
                ReleaseNotesVisible = true;
            });

            // The async lambda becomes an Action, so BaseCommand's Task.Run finishes at the first
            // await; errors are handled by this lambda's own try.
            InstallUpdate = new BaseCommand(async () =>
            {
                try
                {
                    await Task.Run(Updater.InstallUpdate);
                }
                catch (Exception)
                {
                    // Storage could not be reached; the update stays offered for another try.
                }
            });
            
            // Commits the edited key: StoredLicenseKey's setter passes it to
            // Licensing.SetLicenseKey, then the full refresh re-reads the license.
            ChangeKey = new ChangeKeyCommand(() =>
            {
                StoredLicenseKey = LicenseKey;
                RefreshView();
            }, () =>
            {
                // A null key gives a null comparison, which is false, so both null and "" disable
                // the command.
                return LicenseKey?.Length > 0;
            });
            // Discards unsaved edits by copying the committed key back into the text field.
            ResetKey = new ResetKeyCommand(() =>
            {
                LicenseKey = StoredLicenseKey;
            });

            // A lighter RefreshView: no licensing step and no change to MessageVisibility.
            RefreshPackages = new BaseCommand(async () =>
            {
                SyncSpin = true;
                try
                {
                    Softwares = await Task.Run(UpdateSoftwares);
                    // The spinner covers only the package fetch, not the update check that
                    // follows.
                    SyncSpin = false;
                    UpdateAvailable = await Task.Run(Updater.UpdateAvailable);
                }
                catch (Exception)
                {
                    SyncSpin = false;
                }
                ResetTimer();
            });

            OpenHelp = new BaseCommand(() =>
            {
                Process.Start("https://helpcentre.example/");
            });

            // This is async void, so the constructor does not wait for it. Licensing and the
            // package fetch continue after construction returns, with every command in place.
            RefreshView();
        }

        /// <summary>
        /// Licensing runs first so the static Licensing.UserLicense is read only after
        /// SetupLicensing has returned. The timer is re-armed whether or not a step threw.
        /// </summary>
        private async void RefreshView()
        {
            SyncSpin = true;
            try
            {
                await Task.Run(SetupLicensing);
                Softwares = await Task.Run(UpdateSoftwares);
                SyncSpin = false;
                MessageVisibility = Licensing.UserLicense == null;
                UpdateAvailable = await Task.Run(Updater.UpdateAvailable);
            }
            catch (Exception)
            {
                // A failed fetch or check leaves the list as it was; the timer tries again.
                SyncSpin = false;
            }
            ResetTimer();
        }

        private bool _updateAvailable;

        public bool UpdateAvailable
        {
            get => _updateAvailable;
            set
            {
                if (_updateAvailable == value) return;
                _updateAvailable = value;
                OnPropertyChanged(nameof(UpdateAvailable));
            }
        }

        private string _licenseKey;

        public string LicenseKey
        {
            get => _licenseKey;
            set
            {
                if (string.Equals(_licenseKey, value)) return;
                _licenseKey = value;
                OnPropertyChanged(nameof(LicenseKey));
                // This setter can run on a pool thread (SetupLicensing runs inside Task.Run), so
                // CanExecuteChanged is raised through the UI dispatcher, where WPF command sources
                // expect it.
                Application.Current.Dispatcher.BeginInvoke(new Action(ChangeKey.RaiseCanExecuteChanged));
            }
        }

        private string _storedLicenseKey;

        /// <summary>
        /// The committed key, private to this class; every change is handed to
        /// Licensing.SetLicenseKey and also changes the text of LicenseKeyButtonMessage.
        /// </summary>
        private string StoredLicenseKey
        {
            get => _storedLicenseKey;
            set
            {
                // Static string.Equals treats two nulls as equal, so loading a null key over the
                // initial null does nothing.
                if (string.Equals(_storedLicenseKey, value)) return;
                _storedLicenseKey = value;
                Licensing.SetLicenseKey(_storedLicenseKey);
                OnPropertyChanged(nameof(StoredLicenseKey));
                OnPropertyChanged(nameof(LicenseKeyButtonMessage));
            }
        }

        /// <summary>
        /// Copies the saved key into both the committed and the editable property, so the text box
        /// starts showing what is stored.
        /// </summary>
        private void SetupLicensing()
        {
            StoredLicenseKey = Licensing.GetLicenseKey();
            LicenseKey = StoredLicenseKey;
            Licensing licensing = new Licensing();
            licensing.RetrieveLicense();
        }

        /// <summary>
        /// Builds the whole collection on the calling pool thread and returns it for a single
        /// assignment. Each package row gets two callbacks, one showing or hiding the shared
        /// release-notes panel and one supplying its notes, so every row drives the same panel.
        /// </summary>
        private ObservableCollection<SoftwareViewModel> UpdateSoftwares()
        {
            return new ObservableCollection<SoftwareViewModel>(
                Blob.GetAvailableSoftware().Softwares.Select(x => new SoftwareViewModel(x, visible =>
                    {
                        ReleaseNotesVisible = visible;
                    }, releaseNotes =>
                    {
                        ReleaseNotes = releaseNotes;
                    })
                )
            );
        }

        private ObservableCollection<SoftwareViewModel> _softwares;

        public ObservableCollection<SoftwareViewModel> Softwares
        {
            get => _softwares;
            // No equality check: each refresh assigns a new collection and always notifies.
            set
            {
                _softwares = value;
                OnPropertyChanged(nameof(Softwares));
            }
        }

        private string _licenseKeyTip = "License key information";

        public string LicenseKeyTip
        {
            get => _licenseKeyTip;
            set
            {
                if (string.Equals(_licenseKeyTip, value)) return;
                _licenseKeyTip = value;
                OnPropertyChanged(nameof(LicenseKeyTip));
            }
        }

        private bool _syncSpin;

        public bool SyncSpin
        {
            get => _syncSpin;
            set
            {
                if (_syncSpin == value) return;
                _syncSpin = value;
                OnPropertyChanged(nameof(SyncSpin));
            }
        }

        /// <summary>
        /// Taken from the running assembly's version at construction; the == check compares version
        /// components, not references.
        /// </summary>
        private Version _currentSoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version;

        public Version CurrentSoftwareVersion
        {
            get => _currentSoftwareVersion;
            set
            {
                if (_currentSoftwareVersion == value) return;
                _currentSoftwareVersion = value;
                OnPropertyChanged(nameof(CurrentSoftwareVersion));
            }
        }

        public ChangeKeyCommand ChangeKey { get; }
        public ResetKeyCommand ResetKey { get; }
        public ICommand RefreshPackages { get; }

        private bool _messageVisibility;

        public bool MessageVisibility
        {
            get => _messageVisibility;
            set
            {
                if (_messageVisibility == value) return;
                _messageVisibility = value;
                OnPropertyChanged(nameof(MessageVisibility));
            }
        }

        public ICommand OpenHelp { get; }

        /// <summary>
        /// Like BaseCommand, but CanExecute asks a supplied predicate, and the owner calls
        /// RaiseCanExecuteChanged when the predicate's input changes.
        /// </summary>
        public class ChangeKeyCommand : ICommand
        {
            private readonly Action _newKey;
            private readonly Func<bool> _check;

            /// <summary>
            /// Starting with an empty delegate lets RaiseCanExecuteChanged invoke the event without
            /// a null check.
            /// </summary>
            public event EventHandler CanExecuteChanged = delegate { };

            public ChangeKeyCommand(Action newKey, Func<bool> check)
            {
                _newKey = newKey;
                _check = check;
            }

            public bool CanExecute(object parameter)
            {
                return _check.Invoke();
            }

            public async void Execute(object parameter)
            {
                await Task.Run(() => { _newKey.Invoke(); });
            }

            public void RaiseCanExecuteChanged()
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Unlike the other commands, Execute runs the action synchronously on the caller's thread.
        /// </summary>
        public class ResetKeyCommand : ICommand
        {
            private readonly Action _resetKey;

            public event EventHandler CanExecuteChanged = delegate { };

            public ResetKeyCommand(Action resetKey)
            {
                _resetKey = resetKey;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _resetKey.Invoke();
            }

            public void RaiseCanExecuteChanged()
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// For example, a stored key of "ABC" gives "Re-enter license key"; null or "" gives "Enter
        /// License Key".
        /// </summary>
        public string LicenseKeyButtonMessage => !string.IsNullOrEmpty(StoredLicenseKey) ? "Re-enter license key" : "Enter License Key";

        public class BaseCommand : ICommand
        {
            private readonly Action _action;

            public event EventHandler CanExecuteChanged = delegate { };

            public BaseCommand(Action action)
            {
                _action = action;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            /// <summary>
            /// Runs the action on a pool thread, so actions that touch UI elements directly must
            /// marshal back themselves.
            /// </summary>
            public async void Execute(object parameter)
            {
                await Task.Run(() => { _action.Invoke(); });
            }

            public void RaiseCanExecuteChanged()
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        private ICommand ShowReleaseNotes;

        private ReleaseNotesViewModel _releaseNotes;

        public ReleaseNotesViewModel ReleaseNotes
        {
            get => _releaseNotes;
            set
            {
                _releaseNotes = value;
                OnPropertyChanged(nameof(ReleaseNotes));
            }
        }
    }
}
