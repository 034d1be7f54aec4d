// Stands in for PanCardView's arrow controls: an image at the left or right edge of a carousel
// that, when tapped, moves the carousel it sits in to the previous or next item.
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public abstract class ArrowControl : ContentView
    {
        readonly Image image = new Image();

        protected ArrowControl(bool isRight)
        {
            IsRight = isRight;
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(isRight ? 1 : 0, .5, -1, -1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.PositionProportional);
            Content = image;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Move();
            GestureRecognizers.Add(tap);
        }

        public bool IsRight { get; }

        public ImageSource ImageSource
        {
            get { return image.Source; }
            set { image.Source = value; }
        }

        void Move()
        {
            if (!(Parent is CardsView cardsView))
                return;
            if (IsRight)
                cardsView.MoveNext();
            else
                cardsView.MovePrevious();
        }
    }

    public class LeftArrowControl : ArrowControl
    {
        public LeftArrowControl()
            : base(false)
        {
        }
    }

    public class RightArrowControl : ArrowControl
    {
        public RightArrowControl()
            : base(true)
        {
        }
    }
}
