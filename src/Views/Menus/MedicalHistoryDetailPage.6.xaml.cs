using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicalHistoryDetailPage : ContentPage
    {
        /// <summary>
        /// Parameterless constructor; the page's content and bindings come from its XAML.
        /// </summary>
        public MedicalHistoryDetailPage()
        {
            // Must run first, or XAML-named elements stay null.
            InitializeComponent();
        }
    }
}
