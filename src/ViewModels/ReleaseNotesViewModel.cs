/*
 * Builds the release-notes panel for one package. The title names the package, each supplied note
 * becomes a ReleaseNoteViewModel in an observable list, and a flag records whether that list came
 * out empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Valdefen.TalbeNo.ViewModels
{
public class ReleaseNotesViewModel : BaseViewModel
{
    private ObservableCollection<ReleaseNoteViewModel> _items;
    public ReleaseNotesViewModel(IEnumerable<Valdefen.TalbeNo.Core.IReleaseNote> releaseNotes,string packageName)
    {
        Title = "Release notes for " +packageName;
        Items = new ObservableCollection<ReleaseNoteViewModel>(releaseNotes.Select(x => new ReleaseNoteViewModel(x)));
        // Set once here: replacing Items or adding to it later leaves this flag unchanged.
        NoReleaseNotesAvailable = Items.Count < 1;
    }
    /// <summary>
    /// Gives an empty list, so NoReleaseNotesAvailable starts true under a fixed package name.
    /// </summary>
    public ReleaseNotesViewModel() : this(new List<Valdefen.TalbeNo.Core.IReleaseNote>(),"Test Package")
    {
    }

    public ObservableCollection<ReleaseNoteViewModel> Items
    {
        get => _items;
        set
        {
            _items = value;
            OnPropertyChanged(nameof(Items));
        }
    }

    private bool _noReleaseNotesAvailable;
    public bool NoReleaseNotesAvailable
    {
        get => _noReleaseNotesAvailable;
        set
        {
            if (_noReleaseNotesAvailable== value) return;
            _noReleaseNotesAvailable = value;
            OnPropertyChanged(nameof(NoReleaseNotesAvailable));
        }
    }

    /// <summary>
    /// Derived on each read, but no change notification is raised for it when
    /// NoReleaseNotesAvailable changes.
    /// </summary>
    public bool ReleaseNotesAvailable => !NoReleaseNotesAvailable;
    private string _title;
    public string Title
    {
        get => _title;
        set
        {
            if (string.Equals(_title, value))
                return;
            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }
}
}
