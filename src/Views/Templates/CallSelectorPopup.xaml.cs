namespace ZenteTo.Views.Templates {
	
	
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class CallSelectorPopup : global::Rg.Plugins.Popup.Pages.PopupPage {
		
		/// <summary>
		/// Visual content and scale-in/out animation come from the paired XAML file.
		/// </summary>
		public CallSelectorPopup() {
			// Must run before touching named elements like busyIndicator or Title.
			this.InitializeComponent();
		}
	}
}
