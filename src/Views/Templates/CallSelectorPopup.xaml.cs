/*
 * Code-behind for a popup page whose layout comes from build-time-compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Templates {
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CallSelectorPopup : PopupPage {
		
		public CallSelectorPopup() {
			// Builds the XAML-defined content; named elements exist only after this call.
			this.InitializeComponent();
		}
	}
}
