using System.Drawing;
using System.Drawing.Imaging;

namespace SimplePiano
{
    /// <summary>
    /// A key or button of the skin: its place, its up and down images, and the command that a
    /// toolbar button stands for.
    /// </summary>
    public class CGUIKey
    {
        public Rectangle Bounds;
        public Bitmap ImageUp;
        public Bitmap ImageDown;
        public bool Pressed;
        /// <summary>
        /// Leaves out the colour of the image's top-left pixel when drawing.
        /// </summary>
        public bool UseTransparency;
        public int Command;

        public bool Contains(int X, int Y)
        {
            return Bounds.Contains(X, Y);
        }

        public bool IntersectsWith(Rectangle Rect)
        {
            return Bounds.IntersectsWith(Rect);
        }

        public void DrawTo(Graphics gfx)
        {
            Bitmap Image = Pressed ? ImageDown : ImageUp;
            ImageAttributes Attributes = new ImageAttributes();
            if (UseTransparency)
            {
                Color Key = Image.GetPixel(0, 0);
                Attributes.SetColorKey(Key, Key);
            }
            gfx.DrawImage(Image, Bounds, 0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel, Attributes);
            Attributes.Dispose();
        }
    }
}
