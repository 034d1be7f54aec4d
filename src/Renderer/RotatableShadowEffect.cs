using Xamarin.Forms;

namespace ZenteTo.Renderer
{
    /// <summary>
    /// Routes to the platform effect that casts a shadow of Color, turned by Rotation degrees.
    /// Where no platform effect is registered, it does nothing.
    /// </summary>
    public class RotatableShadowEffect : RoutingEffect
    {
        public RotatableShadowEffect() : base("ZenteTo.RotatableShadowEffect")
        {
        }

        public Color Color { get; set; }

        public double Rotation { get; set; }
    }
}
