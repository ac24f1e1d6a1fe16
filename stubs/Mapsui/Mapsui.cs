// Stand-in for Mapsui's Forms map (the map renderer, not served): the MapView control and the
// style types that the app names.
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace Mapsui.UI.Forms
{
    public class MapView : View
    {
    }
}

namespace Mapsui.Styles
{
    public class SymbolStyle
    {
        public int BitmapId { get; set; }

        public double SymbolScale { get; set; }

        public Offset SymbolOffset { get; set; }
    }

    public class Offset
    {
        readonly double x, y;

        public Offset(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class BitmapRegistry
    {
        readonly List<Stream> bitmaps = new List<Stream>();

        public static BitmapRegistry Instance { get; } = new BitmapRegistry();

        public int Register(Stream bitmap)
        {
            bitmaps.Add(bitmap);
            return bitmaps.Count - 1;
        }
    }

    public class Color
    {
    }
}
