// Stand-in for the package Xamarin.FFImageLoading.Svg.Forms, which no registry serves: the view
// that shows an SVG image. It holds its source and draws nothing; no renderer runs here.
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(SvgCachedImage));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
