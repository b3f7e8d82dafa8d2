/*
 * At startup, builds the main view, gives it a new TalbeNoViewModel as its binding source, and
 * shows it.
 */
using System.Windows;
using Valdefen.TalbeNo.ViewModels;
using Valdefen.TalbeNo.Views;

namespace Valdefen.TalbeNo
{
    public partial class App
    {
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            var view = new TalbeNoView
            {
                DataContext = new TalbeNoViewModel()
            };
            view.Show();
        }
    }
}
