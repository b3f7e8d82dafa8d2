/*
 * Code-behind for the main window: the constructor places it in the bottom-right corner of the
 * desktop work area, and the close button collapses the release-notes panel.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace Valdefen.TalbeNo.Views
{
    public partial class TalbeNoView
    {
        public TalbeNoView()
        {
            InitializeComponent();
            PositionWindow();
        }

        public void PositionWindow()
        {
            var workingArea = SystemParameters.WorkArea;
            // WorkArea leaves out the taskbar, so the window sits just above or beside it.
            Left = workingArea.Right - Width;
            Top = workingArea.Bottom - Height;
        }

        private void CloseReleaseNotesPanel_OnClick(object sender, RoutedEventArgs e)
        {
            Panel.Visibility = Visibility.Collapsed;
        }
    }
}
