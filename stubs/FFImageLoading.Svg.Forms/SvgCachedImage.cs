// Stands in for FFImageLoading's SvgCachedImage: a CachedImage whose Source is an SVG picture.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
