using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PCAudioMixer
{
    /// <summary>
    /// The drag feedback: a translucent copy of the adorned element with a small circle at each
    /// corner, shifted by LeftOffset and TopOffset to where the element will land.
    /// </summary>
    public class SimpleCircleAdorner : Adorner
    {
        private double leftOffset;
        private double topOffset;

        public SimpleCircleAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        public double LeftOffset
        {
            get { return leftOffset; }
            set { leftOffset = value; InvalidateVisual(); }
        }

        public double TopOffset
        {
            get { return topOffset; }
            set { topOffset = value; InvalidateVisual(); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            Rect bounds = new Rect(new Point(leftOffset, topOffset), AdornedElement.RenderSize);
            dc.DrawRectangle(new VisualBrush(AdornedElement) { Opacity = 0.5 }, null, bounds);
            Brush fill = new SolidColorBrush(Color.FromArgb(255, 180, 1, 101));
            foreach (Point corner in new[] { bounds.TopLeft, bounds.TopRight, bounds.BottomLeft, bounds.BottomRight })
            {
                dc.DrawEllipse(fill, null, corner, 4, 4);
            }
        }
    }
}
