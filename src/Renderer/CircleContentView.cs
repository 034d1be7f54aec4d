using Xamarin.Forms;

namespace ZenteTo.Renderer
{
    /// <summary>
    /// A ContentView that the platform renderers clip to a circle.
    /// </summary>
    public class CircleContentView : ContentView
    {
    }
}
