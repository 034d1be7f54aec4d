using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicalHistoryDetailPage : ContentPage
    {
        /// <summary>
        /// Layout lives in the compiled XAML; InitializeComponent must run before any child is
        /// touched.
        /// </summary>
        public MedicalHistoryDetailPage()
        {
            InitializeComponent();
        }
    }
}
