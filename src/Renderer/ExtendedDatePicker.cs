using Xamarin.Forms;

namespace ZenteTo.Renderer
{
    /// <summary>
    /// A DatePicker whose border colour is set from XAML; the platform renderers draw the border.
    /// </summary>
    public class ExtendedDatePicker : DatePicker
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtendedDatePicker), Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }
}
