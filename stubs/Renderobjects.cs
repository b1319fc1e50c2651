// Stand-in for the maker's Ixvera.IFace.Renderobjects types: only what src/ uses.
namespace Ixvera.IFace.Renderobjects
{
    public enum BitmapColorType
    {
        GRAY,
        RGB
    }

    public enum VerticalAlignment
    {
        VA_TOP,
        VA_BOTTOM,
        VA_MIDDLE
    }

    public enum HorizontalAlignment
    {
        HA_LEFT,
        HA_RIGHT,
        HA_CENTER
    }

    public class Box
    {
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
    }

    public class TextParams
    {
        public string Text { get; set; }
        public Box TextBox { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public string Font { get; set; }
        public double FontSize { get; set; }
    }
}
