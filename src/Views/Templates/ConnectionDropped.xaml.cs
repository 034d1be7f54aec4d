using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Templates
{
    /// <summary>
    /// Shown while the device has no internet access; the shell pops it when access returns.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionDropped : ContentPage
    {
        public ConnectionDropped()
        {
            InitializeComponent();
        }
    }
}
