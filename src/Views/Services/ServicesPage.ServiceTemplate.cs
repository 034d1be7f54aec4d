/*
 * Builds, in code, the card shown for each service item in the page's list. CreateServiceTemplate
 * wraps CreateServiceView in a DataTemplate, so the items control calls the factory once per item
 * and each card gets its own view tree. Every shown value (logo, name, fee, plan interval, tracker
 * status, days left) comes from bindings against the item's properties, resolved once the control
 * sets the card's BindingContext. The only path back into the page is the Request Now button,
 * whose Clicked event goes to RequestService with the bound item as its CommandParameter.
 */
using FFImageLoading.Forms;
using ZenteTo.Helper;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    public partial class ServicesPage : ContentPage
    {
		private DataTemplate CreateServiceTemplate()
		{
			// Passing the factory method rather than one built view matters: a single shared View
			// cannot sit in several cells, while the delegate yields fresh controls for each item.
			return new DataTemplate(CreateServiceView);
		}

		private View CreateServiceView()
		{
			// Downsampling to the 160 height request keeps decoded bitmaps small, and the
			// placeholder file shows until the bound Logo source finishes loading.
			var logo = new CachedImage
			{
				BitmapOptimizations = true,
				DownsampleToViewSize = true,
				HeightRequest = 160d,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				LoadingPlaceholder = ImageSource.FromFile("medical_service_template.png"),
				VerticalOptions = LayoutOptions.Start
			};
			logo.SetBinding(CachedImage.SourceProperty, "Logo");

			var nameLabel = new Label
			{
				FontFamily = "Myriad-Bold",
				FontSize = 20d,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = (Color)FindResource("PrimaryColor")
			};
			nameLabel.SetBinding(Label.TextProperty, "Name");

			var feeLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 22d,
				HorizontalOptions = LayoutOptions.Center,
				TextColor = (Color)FindResource("PrimaryColor")
			};
			// The converter runs first and its output fills {0}; for example, a converted value of
			// 150.00 renders as "ETB 150.00 /service".
			feeLabel.SetBinding(Label.TextProperty, new Binding("ServiceFee",
				converter: (IValueConverter)FindResource("decimalConverter"),
				stringFormat: "ETB {0} /service"));
			// A per-item decoration, so the fee can be struck through or underlined without
			// changing its text.
			feeLabel.SetBinding(Label.TextDecorationsProperty, "TextDecoration");

			var planTitleLabel = new Label
			{
				FontSize = 18d,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Text = "This month plan",
				TextColor = (Color)FindResource("PrimaryColor")
			};

			var intervalLabel = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.Gray
			};
			intervalLabel.SetBinding(Label.TextProperty, "CurrentMonthInterval");

			var trackerLabel = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			trackerLabel.SetBinding(Label.TextProperty, "TrackerStatus");

			var planLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical
			};
			planLayout.Children.Add(planTitleLabel);
			planLayout.Children.Add(intervalLabel);
			planLayout.Children.Add(trackerLabel);

			var planFrame = new Frame
			{
				Padding = new Thickness(30d, 20d),
				BackgroundColor = Color.White,
				CornerRadius = 40f,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Content = planLayout
			};
			// Hides the whole monthly plan box, its fixed title included, unless the item reports
			// a subscription.
			planFrame.SetBinding(VisualElement.IsVisibleProperty, "IsServiceSubscribed");

			var requestButton = new Button
			{
				BackgroundColor = (Color)FindResource("PrimaryColor"),
				CornerRadius = 10,
				FontSize = 16d,
				Text = "Request Now",
				TextColor = Color.White,
				TextTransform = TextTransform.None
			};
			requestButton.Clicked += RequestService;
			// Binding to "." puts the item itself in CommandParameter; no Command is set, so this
			// only lets the Clicked handler recover the tapped item from the sender Button.
			requestButton.SetBinding(Button.CommandParameterProperty, ".");

			var dayLeftLabel = new Label
			{
				FontAttributes = FontAttributes.Italic,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = (Color)FindResource("PrimaryDarkColor"),
				VerticalOptions = LayoutOptions.EndAndExpand
			};
			// Shown only when DayLeftEnabled is true; EndAndExpand pushes it past the button to
			// the end of the horizontal row.
			dayLeftLabel.SetBinding(VisualElement.IsVisibleProperty, "DayLeftEnabled");
			dayLeftLabel.SetBinding(Label.TextProperty, "SubscriptionDayLeft");

			var actionLayout = new StackLayout
			{
				Margin = new Thickness(0d, 20d, 0d, 0d),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal
			};
			actionLayout.Children.Add(requestButton);
			actionLayout.Children.Add(dayLeftLabel);

			var detailLayout = new StackLayout
			{
				Padding = new Thickness(5d),
				Spacing = 15d,
				VerticalOptions = LayoutOptions.End
			};
			Grid.SetRow(detailLayout, 2);
			detailLayout.Children.Add(feeLabel);
			detailLayout.Children.Add(planFrame);
			detailLayout.Children.Add(actionLayout);

			var contentLayout = new StackLayout
			{
				Padding = new Thickness(0d, 0d, 0d, 30d),
				Spacing = 10d
			};
			contentLayout.Children.Add(logo);
			contentLayout.Children.Add(nameLabel);
			contentLayout.Children.Add(detailLayout);

			var cardFrame = new Frame
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(20d, 20d, 20d, 0d),
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				CornerRadius = 10f,
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Content = contentLayout
			};

			// Keeping the scrollbar always visible signals that a card taller than its slot can be
			// scrolled.
			var scrollView = new ScrollView
			{
				VerticalScrollBarVisibility = ScrollBarVisibility.Always,
				Content = cardFrame
			};

			return new ContentView
			{
				Content = scrollView
			};
		}
	}
}
