/*
 * A mutable width and height pair in integers; its default value has both zero.
 */
namespace ImageInterfaces.ColorConvert
{
    public struct Int32Size
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public Int32Size(int w, int h)
        {
            Width = w;
            Height = h;
        }
    }
}
