// Stands in for PanCardView's CardsView and CarouselView: a carousel that shows one ItemTemplate
// view per item of ItemsSource. Nothing is drawn or swiped: the item views sit in a plain
// StackLayout, and the current one (SelectedIndex) is moved by the arrow controls and, when
// SlideShowDuration is set, by a timer. The linked IndicatorView gets the items and the position.
using System.Collections;
using Xamarin.Forms;

namespace PanCardView
{
    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CardsView),
                propertyChanged: (bindable, oldValue, newValue) => ((CardsView)bindable).Rebuild());

        readonly StackLayout cardsLayout = new StackLayout();
        DataTemplate itemTemplate;
        IndicatorView indicatorView;
        int selectedIndex;
        bool slideShowRunning;

        public CardsView()
        {
            SetLayoutBounds(cardsLayout, new Rectangle(0, 0, 1, 1));
            SetLayoutFlags(cardsLayout, AbsoluteLayoutFlags.All);
            Children.Add(cardsLayout);
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                Rebuild();
            }
        }

        public IndicatorView IndicatorView
        {
            get { return indicatorView; }
            set
            {
                indicatorView = value;
                UpdateIndicator();
            }
        }

        /// <summary>
        /// IsCyclical, SlideShowDuration, SelectedIndex and ItemTemplate are plain properties in
        /// this stub, so XAML can set them but cannot bind to them, unlike PanCardView, where they
        /// are bindable properties. Changing SlideShowDuration later starts no timer here until the
        /// items are rebuilt or the view gets a parent.
        /// </summary>
        public bool IsCyclical { get; set; }

        // Milliseconds between automatic moves to the next item; 0 turns the slide show off.
        public int SlideShowDuration { get; set; }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                int count = ItemsSource?.Count ?? 0;
                if (count == 0)
                    value = 0;
                else if (IsCyclical)
                    value = ((value % count) + count) % count;
                else if (value < 0)
                    value = 0;
                else if (value >= count)
                    value = count - 1;
                if (selectedIndex == value)
                    return;
                selectedIndex = value;
                OnPropertyChanged();
                UpdateIndicator();
            }
        }

        internal void MoveNext()
        {
            SelectedIndex++;
        }

        internal void MovePrevious()
        {
            SelectedIndex--;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            StartSlideShow();
        }

        void Rebuild()
        {
            cardsLayout.Children.Clear();
            var items = ItemsSource;
            if (items != null && itemTemplate != null)
            {
                foreach (var item in items)
                {
                    var template = itemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : itemTemplate;
                    var content = template.CreateContent();
                    var view = content as View ?? (content as ViewCell)?.View;
                    if (view == null)
                        continue;
                    view.BindingContext = item;
                    cardsLayout.Children.Add(view);
                }
            }
            selectedIndex = 0;
            UpdateIndicator();
            StartSlideShow();
        }

        void UpdateIndicator()
        {
            if (indicatorView == null)
                return;
            indicatorView.ItemsSource = ItemsSource;
            indicatorView.Position = selectedIndex;
        }

        void StartSlideShow()
        {
            if (slideShowRunning || SlideShowDuration <= 0 || Parent == null || (ItemsSource?.Count ?? 0) < 2)
                return;
            slideShowRunning = true;
            Device.StartTimer(System.TimeSpan.FromMilliseconds(SlideShowDuration), () =>
            {
                if (Parent == null || SlideShowDuration <= 0 || (ItemsSource?.Count ?? 0) < 2)
                {
                    slideShowRunning = false;
                    return false;
                }
                MoveNext();
                return true;
            });
        }
    }

    public class CarouselView : CardsView
    {
    }
}
