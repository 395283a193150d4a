// Stand-in for the Unity engine: Texture, Texture2D (real pixels; JPEG encoding and image decoding through System.Drawing) and Sprite.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] internal int m_Width = 1;
        [SerializeField] internal int m_Height = 1;

        internal Texture() { }

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public sealed class Texture2D : Texture
    {
        // Rows from the bottom up, as Unity keeps them.
        [SerializeField] Color32[] m_Pixels;

        // A blank 1x1 texture, for a placeholder.
        internal Texture2D() : this(1, 1) { }

        public Texture2D(int width, int height)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture dimensions must be positive.");
            resize(width, height);
        }

        void resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
        }

        // Outside the texture the coordinates wrap around (Unity's default wrap mode, Repeat).
        int index(int x, int y)
        {
            // Coordinates always wrap here, as there is no wrap mode; Unity clamps them instead
            // when the texture's wrap mode is Clamp.
            x %= m_Width; if (x < 0) x += m_Width;
            y %= m_Height; if (y < 0) y += m_Height;
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y) { return m_Pixels[index(x, y)]; }
        public void SetPixel(int x, int y, Color color) { m_Pixels[index(x, y)] = color; }
        /// <summary>
        /// The body is empty here: Unity uploads the pixels to the graphics card, but in this stub
        /// GetPixel reads the same array, so changes show without Apply.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }

        public byte[] EncodeToJPG(int quality)
        {
            using (Bitmap bmp = toBitmap(PixelFormat.Format24bppRgb))
            using (MemoryStream ms = new MemoryStream())
            {
                ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                EncoderParameters ps = new EncoderParameters(1);
                ps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Mathf.Clamp(quality, 1, 100));
                bmp.Save(ms, codec, ps);
                return ms.ToArray();
            }
        }

        // Takes the size and pixels of an image (JPEG, PNG...); false, and the texture unchanged, if it is none.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                // Any format that System.Drawing reads, such as BMP or GIF, is accepted here;
                // Unity's LoadImage takes JPEG and PNG.
                using (MemoryStream ms = new MemoryStream(data))
                using (Image img = Image.FromStream(ms))
                using (Bitmap bmp = new Bitmap(img))
                {
                    int w = bmp.Width, h = bmp.Height;
                    BitmapData bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    byte[] row = new byte[w * 4];
                    Color32[] pixels = new Color32[w * h];
                    for (int y = 0; y < h; y++)
                    {
                        Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, row.Length);
                        int dst = (h - 1 - y) * w;
                        for (int x = 0; x < w; x++)
                            pixels[dst + x] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], row[x * 4 + 3]);
                    }
                    bmp.UnlockBits(bd);
                    resize(w, h);
                    m_Pixels = pixels;
                    return true;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is ExternalException || e is OutOfMemoryException)
            {
                return false;
            }
        }

        Bitmap toBitmap(PixelFormat format)
        {
            int w = m_Width, h = m_Height, bpp = format == PixelFormat.Format24bppRgb ? 3 : 4;
            Bitmap bmp = new Bitmap(w, h, format);
            BitmapData bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, format);
            byte[] row = new byte[bd.Stride];
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = m_Pixels[src + x];
                    row[x * bpp] = c.b;
                    row[x * bpp + 1] = c.g;
                    row[x * bpp + 2] = c.r;
                    if (bpp == 4) row[x * bpp + 3] = c.a;
                }
                Marshal.Copy(row, 0, bd.Scan0 + y * bd.Stride, bd.Stride);
            }
            bmp.UnlockBits(bd);
            return bmp;
        }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        [SerializeField] float m_PixelsToUnits = 100f;
        [SerializeField] Vector4 m_Border;

        // A blank sprite over a blank 1x1 texture, for a placeholder.
        internal Sprite()
        {
            m_Texture = new Texture2D();
            m_Rect = new Rect(0, 0, 1, 1);
            m_Pivot = new Vector2(0.5f, 0.5f);
        }

        internal Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, Vector4 border)
        {
            m_Texture = texture;
            m_Rect = rect;
            m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            m_PixelsToUnits = pixelsPerUnit;
            m_Border = border;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (isNull(texture)) throw new ArgumentNullException("texture");
            if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create a sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a "
                               + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite(texture, rect, pivot, pixelsPerUnit, Vector4.zero);
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        public Rect textureRect { get { return m_Rect; } }
        public Vector4 border { get { return m_Border; } }
        public float pixelsPerUnit { get { return m_PixelsToUnits; } }

        // In pixels from the rect's bottom left corner.
        public Vector2 pivot { get { return m_Pivot; } }

        // In local units around the pivot.
        public Bounds bounds
        {
            get
            {
                Vector2 size = m_Rect.size / m_PixelsToUnits;
                Vector2 center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsToUnits;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
            }
        }
    }
}
