/*
 * Wraps one release note for display and offers a command that opens it. The command downloads the
 * note's bytes, saves them as a PDF named after the note in a shared folder, and opens that file
 * through Process.Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

namespace Valdefen.TalbeNo.ViewModels
{
public class ReleaseNoteViewModel : BaseViewModel
{
    private string _name;
    public ReleaseNoteViewModel(Valdefen.TalbeNo.Core.IReleaseNote releaseNote)
    {
        Name = releaseNote.Name;

        // A null download or a failed write leaves nothing to open; an open failure is swallowed.
        OpenCommand = new TalbeNoViewModel.BaseCommand(() =>
        {
            var file_data = releaseNote.Download();
            if (file_data == null) return;

            var folder = Valdefen.TalbeNo.Core.Blob.ReleaseNote.FolderLocation; 
            // CreateDirectory returns without error when the folder already exists, so repeated
            // clicks reuse it.
            Directory.CreateDirectory(folder);
            // A note named "v2" is saved as v2.pdf; WriteAllBytes overwrites any earlier file with
            // that name.
            var filepath = Path.Combine(folder, releaseNote.Name + ".pdf");
            try
            {
                File.WriteAllBytes(filepath, file_data);
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                Process.Start(filepath);
            }
            catch (Exception)
            {
            }
        });
    }
    public string Name
    {
        get => _name;
        set => _name = value;
    }
    public ICommand OpenCommand { get; }

}
}
