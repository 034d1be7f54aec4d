using Xamarin.Forms;

namespace ZenteTo.Renderer
{
    /// <summary>
    /// An Entry drawn without its native underline or border; the platform renderers give it that look.
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }
}
