// Stand-in for the Unity engine: Screen, a fixed window whose size the host may set.
namespace UnityEngine
{
    public struct Resolution
    {
        int m_Width;
        int m_Height;
        int m_RefreshRate;

        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }
        public int refreshRate { get { return m_RefreshRate; } set { m_RefreshRate = value; } }

        public override string ToString()
        {
            return m_Width + " x " + m_Height + " @ " + m_RefreshRate + "Hz";
        }
    }

    public static class Screen
    {
        static int s_width = 1920;
        static int s_height = 1080;

        public static int width { get { return s_width; } internal set { s_width = value; } }
        public static int height { get { return s_height; } internal set { s_height = value; } }

        // The display's mode; the window fills the display here.
        public static Resolution currentResolution
        {
            get { return new Resolution { width = s_width, height = s_height, refreshRate = 60 }; }
        }
    }
}
