using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace PCAudioMixer
{
    public enum Unit { Cm, Inch }

    public enum MarksLocation { Up, Down }

    /// <summary>
    /// A horizontal scale: a mark at every unit, the number at mark i being i x MarkNumbers.
    /// </summary>
    public class Ruler : FrameworkElement
    {
        public Unit Unit { get; set; }
        public double Zoom { get; set; } = 1;
        public double Length { get; set; }
        /// <summary>
        /// When true, Length follows the width, so the scale grows with the ruler.
        /// </summary>
        public bool AutoSize { get; set; }
        public MarksLocation Marks { get; set; }
        public int MarkNumbers { get; set; } = 1;

        protected override Size MeasureOverride(Size availableSize)
        {
            // A Canvas sets no height, so the ruler has one of its own.
            return new Size(0, 24);
        }

        protected override void OnRender(DrawingContext dc)
        {
            double unit = (Unit == Unit.Cm ? 96 / 2.54 : 96) * Zoom;
            if (AutoSize)
                Length = ActualWidth / unit;
            Pen pen = new Pen(Brushes.White, 1);
            double edge = Marks == MarksLocation.Down ? ActualHeight : 0;
            double tip = Marks == MarksLocation.Down ? ActualHeight - 8 : 8;
            dc.DrawLine(pen, new Point(0, edge), new Point(Length * unit, edge));
            for (int i = 0; i <= Length; i++)
            {
                dc.DrawLine(pen, new Point(i * unit, edge), new Point(i * unit, tip));
                FormattedText number = new FormattedText((i * MarkNumbers).ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                dc.DrawText(number, new Point(i * unit + 2, Marks == MarksLocation.Down ? 0 : ActualHeight - number.Height));
            }
        }
    }
}
