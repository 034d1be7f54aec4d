/*
 * Draws a horizontal row of five tappable star images and keeps them in step with six bindable
 * properties. The constructor builds the images once and wires one tap handler per star. After
 * that, only UpdateStars changes their size or source. Changes to size, either image or
 * SelectedStarValue reach UpdateStars through OnStarsChanged. A tap first writes SelectedStarValue
 * and only then runs Command.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ZenteTo.Controls
{
    /// <summary>
    /// A row of five star images. Tapping star N sets SelectedStarValue to N, shows stars 1 to N with
    /// FillStarImage and the rest with EmptyStarImage, and runs Command with N as its parameter.
    /// </summary>
    public class RattingBar : ContentView
    {
        /// <summary>
        /// Sets both the number of images built and the array length; a SelectedStarValue above 5
        /// fills every star, and 0 or below fills none.
        /// </summary>
        const int StarCount = 5;

        /// <summary>
        /// Defaults to 30; a change resizes all five images at once through OnStarsChanged.
        /// </summary>
        public static readonly BindableProperty ImageWidthProperty =
            BindableProperty.Create(nameof(ImageWidth), typeof(double), typeof(RattingBar), 30d, propertyChanged: OnStarsChanged);

        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(RattingBar), 30d, propertyChanged: OnStarsChanged);

        /// <summary>
        /// Has no change callback, because Command is read only at the moment a star is tapped.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RattingBar), null);

        /// <summary>
        /// TwoWay, so the value written by a tap flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedStarValueProperty =
            BindableProperty.Create(nameof(SelectedStarValue), typeof(int), typeof(RattingBar), 0, BindingMode.TwoWay, propertyChanged: OnStarsChanged);

        public static readonly BindableProperty FillStarImageProperty =
            BindableProperty.Create(nameof(FillStarImage), typeof(ImageSource), typeof(RattingBar), null, propertyChanged: OnStarsChanged);

        public static readonly BindableProperty EmptyStarImageProperty =
            BindableProperty.Create(nameof(EmptyStarImage), typeof(ImageSource), typeof(RattingBar), null, propertyChanged: OnStarsChanged);

        public double ImageWidth
        {
            get => (double)GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public int SelectedStarValue
        {
            get => (int)GetValue(SelectedStarValueProperty);
            set => SetValue(SelectedStarValueProperty, value);
        }

        public ImageSource FillStarImage
        {
            get => (ImageSource)GetValue(FillStarImageProperty);
            set => SetValue(FillStarImageProperty, value);
        }

        public ImageSource EmptyStarImage
        {
            get => (ImageSource)GetValue(EmptyStarImageProperty);
            set => SetValue(EmptyStarImageProperty, value);
        }

        readonly Image[] stars = new Image[StarCount];

        public RattingBar()
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            for (int i = 0; i < StarCount; i++)
            {
                // Copied on each pass because the for loop shares one variable i, so a lambda
                // using i + 1 would make every star report 6.
                int value = i + 1;
                var star = new Image();
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => OnStarTapped(value);
                star.GestureRecognizers.Add(tap);
                stars[i] = star;
                row.Children.Add(star);
            }
            Content = row;
            // Default values never raise propertyChanged, so without this call the images would
            // have no size or source until some property is set.
            UpdateStars();
        }

        void OnStarTapped(int value)
        {
            // Set before the command runs so the stars are redrawn and the binding updated first.
            // Tapping the star already selected leaves the value unchanged but still runs Command.
            // Example: with 3 selected, tapping star 2 fills stars 1 and 2 and executes Command
            // with 2.
            SelectedStarValue = value;
            if (Command != null && Command.CanExecute(value))
                Command.Execute(value);
        }

        static void OnStarsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RattingBar)bindable).UpdateStars();
        }

        void UpdateStars()
        {
            for (int i = 0; i < StarCount; i++)
            {
                stars[i].WidthRequest = ImageWidth;
                stars[i].HeightRequest = ImageHeight;
                // Example: SelectedStarValue 3 gives indexes 0 to 2 FillStarImage and indexes 3
                // and 4 EmptyStarImage.
                stars[i].Source = i < SelectedStarValue ? FillStarImage : EmptyStarImage;
            }
        }
    }
}
