/*
 * Builds the services page entirely in code. It has a header with the menu button, the history
 * button and an active-request count, then a Request/Subscribe tab strip over two stacked panels.
 * Each panel holds a PanCardView carousel bound to a view-model list ("ServiceList" or
 * "SubscriptionPlans") and its own circle indicator.
 */
using PanCardView.Controls;
using ZenteTo.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenteTo.Views.Services
{
    public partial class ServicesPage : ContentPage
    {
        /// <summary>
        /// Starts with empty text, so the header shows no count until code sets one.
        /// </summary>
        private Label ActiveRequestCount;
        private Label lblRequest;
        private Label lblSubscribe;
        private StackLayout RequestLayout;
        /// <summary>
        /// Starts at zero height and its inner call list is hidden, so it takes no space until
        /// something resizes it.
        /// </summary>
        private ScrollView callsContainer;
        private StackLayout callListLayout;
        private PanCardView.CarouselView requestList;
        private IndicatorView requestListIndicator;
        /// <summary>
        /// Starts hidden, so Request is the first panel seen.
        /// </summary>
        private StackLayout SubscribeLayout;
        private PanCardView.CarouselView subscriptionList;
        private IndicatorView SubscriptonListIndicator;

        /// <summary>
        /// Builds the page in code. The Request tab starts orange and shown, with a zero-height
        /// hidden call list; Subscribe starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Shell.SetNavBarIsVisible(this, false);
            Resources.Add("decimalConverter", new DecimalTrailingConverter());

            var pageView = new ContentView();
            var rootGrid = new Grid
            {
                Background = new LinearGradientBrush
                {
                    StartPoint = new Point(1, 0),
                    GradientStops =
                    {
                        new GradientStop { Offset = 0.3f, Color = Color.FromRgb(11, 50, 19) },
                        new GradientStop { Offset = 0.6f, Color = Color.FromRgb(12, 77, 70) }
                    }
                }
            };

            rootGrid.Children.Add(new Image
            {
                Margin = new Thickness(0, 0, -100, 0),
                HeightRequest = 500,
                HorizontalOptions = LayoutOptions.End,
                Opacity = 0.2,
                Source = "welrenex_logo_light.png",
                VerticalOptions = LayoutOptions.CenterAndExpand
            });

            var mainLayout = new StackLayout { Orientation = StackOrientation.Vertical };

            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Start,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(15, 60, 15, 0)
                    : Device.RuntimePlatform == Device.Android ? new Thickness(20, 20, 15, 0)
                    : default(Thickness)
            };

            var menuButton = new ImageButton
            {
                Margin = new Thickness(10, 0),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                Source = "navmenu_icon.png",
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 22d
                    : Device.RuntimePlatform == Device.Android ? 20d
                    : default(double)
            };
            menuButton.Clicked += FlyOutOpener;
            menuButton.SetBinding(ImageButton.CommandProperty, "BackCommand");
            headerLayout.Children.Add(menuButton);

            var historyButton = new ImageButton
            {
                Margin = new Thickness(5, 0),
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = "history.png",
                WidthRequest = 20
            };
            historyButton.Clicked += RequestHistory;
            headerLayout.Children.Add(historyButton);

            ActiveRequestCount = new Label
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.End,
                Text = string.Empty,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Start
            };
            headerLayout.Children.Add(ActiveRequestCount);
            mainLayout.Children.Add(headerLayout);

            var contentScroll = new ScrollView();
            var contentLayout = new StackLayout
            {
                Margin = new Thickness(0, 15, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            var tabGrid = new Grid();
            tabGrid.Children.Add(new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                CornerRadius = 0,
                Opacity = 0.5
            });

            var tabLayout = new FlexLayout
            {
                Padding = new Thickness(10),
                AlignItems = FlexAlignItems.Center,
                BackgroundColor = Color.Transparent,
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.SpaceEvenly
            };

            lblRequest = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = "Request",
                TextColor = Color.Orange
            };
            var requestTap = new TapGestureRecognizer();
            requestTap.Tapped += RequestClicked;
            lblRequest.GestureRecognizers.Add(requestTap);
            tabLayout.Children.Add(lblRequest);

            var subscribeTab = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            var subscribeTap = new TapGestureRecognizer();
            subscribeTap.Tapped += SubscribeClicked;
            subscribeTab.GestureRecognizers.Add(subscribeTap);

            lblSubscribe = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = "Subscribe",
                TextColor = Color.White
            };
            subscribeTab.Children.Add(lblSubscribe);
            subscribeTab.Children.Add(new Image
            {
                Margin = new Thickness(-5, 0, 0, 0),
                HeightRequest = 30,
                IsAnimationPlaying = true,
                Source = "promogif.gif"
            });
            tabLayout.Children.Add(subscribeTab);
            tabGrid.Children.Add(tabLayout);
            contentLayout.Children.Add(tabGrid);

            RequestLayout = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                Padding = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            var helpLayout = new StackLayout
            {
                Margin = new Thickness(20),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            helpLayout.Children.Add(new Label
            {
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Not Sure What You Need?",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            });

            var callLayout = new StackLayout();
            var callTap = new TapGestureRecognizer();
            callTap.Tapped += CallCallCenter;
            callLayout.GestureRecognizers.Add(callTap);

            var callButtonLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            callButtonLayout.Children.Add(new Image
            {
                HeightRequest = 30,
                Source = "call_green"
            });
            callButtonLayout.Children.Add(new Label
            {
                FontFamily = "Myriad-Bold",
                FontSize = 18,
                Text = "Call Us",
                TextColor = (Color)Application.Current.Resources["PrimaryColor"],
                VerticalOptions = LayoutOptions.Center
            });
            callLayout.Children.Add(new Frame
            {
                Padding = new Thickness(15, 5),
                CornerRadius = 20,
                Content = callButtonLayout
            });
            helpLayout.Children.Add(callLayout);
            RequestLayout.Children.Add(helpLayout);

            callsContainer = new ScrollView
            {
                Margin = new Thickness(0, -15, 0, 0),
                BackgroundColor = (Color)Application.Current.Resources["PrimaryLightColor"],
                HeightRequest = 0,
                Orientation = ScrollOrientation.Horizontal
            };
            callListLayout = new StackLayout
            {
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                Orientation = StackOrientation.Horizontal
            };
            BindableLayout.SetItemTemplate(callListLayout, CreateCallTemplate());
            callsContainer.Content = callListLayout;
            RequestLayout.Children.Add(callsContainer);

            RequestLayout.Children.Add(new Label
            {
                Margin = new Thickness(0, 20, 0, 0),
                FontSize = 22,
                HorizontalOptions = LayoutOptions.Center,
                Text = "Our Home Care Services",
                TextColor = Color.White
            });

            var serviceFrame = new Frame
            {
                Margin = new Thickness(40, 20),
                Padding = new Thickness(0, 0, 0, 20),
                BackgroundColor = Color.White,
                CornerRadius = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            var serviceLayout = new StackLayout();

            requestListIndicator = new IndicatorView
            {
                Margin = new Thickness(0, 5),
                IndicatorColor = Color.LightGray,
                IndicatorSize = 14,
                IndicatorsShape = IndicatorShape.Circle,
                SelectedIndicatorColor = (Color)Application.Current.Resources["OrangeColor"],
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            requestList = new PanCardView.CarouselView { IndicatorView = requestListIndicator };
            requestList.SetBinding(PanCardView.CardsView.ItemsSourceProperty, "ServiceList");
            requestList.ItemTemplate = CreateServiceTemplate();
            requestList.Children.Add(new LeftArrowControl
            {
                Margin = new Thickness(-10),
                HeightRequest = 30,
                ImageSource = "backward_gray.png"
            });
            requestList.Children.Add(new RightArrowControl
            {
                Margin = new Thickness(-10),
                HeightRequest = 30,
                ImageSource = "forward_gray.png"
            });
            serviceLayout.Children.Add(requestList);
            serviceFrame.Content = serviceLayout;
            RequestLayout.Children.Add(serviceFrame);
            RequestLayout.Children.Add(requestListIndicator);
            contentLayout.Children.Add(RequestLayout);

            SubscribeLayout = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 0),
                IsVisible = false,
                Orientation = StackOrientation.Vertical
            };
            SubscribeLayout.Children.Add(new Label
            {
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Our Special Subscription Packages",
                TextColor = Color.White
            });

            var subscriptionFrame = new Frame
            {
                Margin = new Thickness(20, 20),
                Padding = new Thickness(0, 0, 0, 20),
                BackgroundColor = Color.White,
                CornerRadius = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            var subscriptionLayout = new StackLayout();

            SubscriptonListIndicator = new IndicatorView
            {
                Margin = new Thickness(0, 5),
                IndicatorColor = Color.LightGray,
                IndicatorSize = 14,
                IndicatorsShape = IndicatorShape.Circle,
                SelectedIndicatorColor = (Color)Application.Current.Resources["OrangeColor"],
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            subscriptionList = new PanCardView.CarouselView { IndicatorView = SubscriptonListIndicator };
            subscriptionList.SetBinding(PanCardView.CardsView.ItemsSourceProperty, "SubscriptionPlans");
            subscriptionList.ItemTemplate = new DataTemplate(CreateSubscriptionPlanView);
            subscriptionList.Children.Add(new LeftArrowControl
            {
                Margin = new Thickness(-10),
                HeightRequest = 30,
                ImageSource = "backward_gray.png"
            });
            subscriptionList.Children.Add(new RightArrowControl
            {
                Margin = new Thickness(-10),
                HeightRequest = 30,
                ImageSource = "forward_gray.png"
            });
            subscriptionLayout.Children.Add(subscriptionList);
            subscriptionFrame.Content = subscriptionLayout;
            SubscribeLayout.Children.Add(subscriptionFrame);
            SubscribeLayout.Children.Add(SubscriptonListIndicator);
            contentLayout.Children.Add(SubscribeLayout);

            contentScroll.Content = contentLayout;
            mainLayout.Children.Add(contentScroll);
            rootGrid.Children.Add(mainLayout);
            pageView.Content = rootGrid;
            Content = pageView;
        }
    }
}
