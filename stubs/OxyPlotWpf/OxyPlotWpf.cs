// Stand-in for OxyPlot.Wpf over OxyPlot.Core 2.0.0: PlotView, PngExporter and SvgExporter. No plot
// renderer is rebuilt: the view draws nothing and PNG images are blank; SVG export is OxyPlot.Core's.
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Holds a plot model; InvalidatePlot updates the model (axes, ranges) and redraws.
    /// </summary>
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public void InvalidatePlot(bool updateData = true)
        {
            ((IPlotModel)Model)?.Update(updateData);
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Gives a white image of the asked size, as a bitmap or a PNG stream.
    /// </summary>
    public class PngExporter
    {
        public int Width { get; set; } = 600;

        public int Height { get; set; } = 400;

        public BitmapSource ExportToBitmap(IPlotModel model)
        {
            var stride = Width * 4;
            var bitmap = BitmapSource.Create(Width, Height, 96, 96, PixelFormats.Bgr32, null, Enumerable.Repeat((byte)255, stride * Height).ToArray(), stride);
            bitmap.Freeze();
            return bitmap;
        }

        public void Export(IPlotModel model, Stream stream)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(ExportToBitmap(model)));
            encoder.Save(stream);
        }
    }

    /// <summary>
    /// OxyPlot.Core's SVG exporter, measuring text with OxyPlot.Core's PDF font metrics.
    /// </summary>
    public class SvgExporter : OxyPlot.SvgExporter
    {
        public SvgExporter()
        {
            TextMeasurer = new PdfRenderContext(Width, Height, OxyColors.Undefined);
        }
    }
}
