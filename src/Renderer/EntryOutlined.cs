using Xamarin.Forms;

namespace ZenteTo.Renderer
{
    /// <summary>
    /// An Entry drawn inside an outline of BorderColor; the platform renderers draw the outline.
    /// </summary>
    public class EntryOutlined : Entry
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(EntryOutlined), Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }
}
