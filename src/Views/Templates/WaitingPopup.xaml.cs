/*
 * Popup page whose caption text comes from the optional constructor argument.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitingPopup : PopupPage
    {
        public WaitingPopup(string title = null)
        {
            InitializeComponent();

            // Must follow InitializeComponent, which builds the Title element from the XAML.
            this.Title.Text = title;
        }
    }
}
