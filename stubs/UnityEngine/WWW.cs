// Stand-in for the Unity engine: WWW, which reads a local path or file:// URL at once (there is no network).
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_url;
        byte[] m_bytes = new byte[0];
        string m_error;

        public WWW(string url)
        {
            if (url == null) throw new ArgumentNullException("url");
            m_url = url;
            string path = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = url.Substring("file://".Length);
            else if (url.Contains("://")) { m_error = "Cannot resolve destination host"; return; }
            try
            {
                m_bytes = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                m_error = "Couldn't open file " + path;
            }
        }

        public string url { get { return m_url; } }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public string error { get { return m_error; } }
        public byte[] bytes { get { return m_bytes; } }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        // A new texture each time; a blank 1x1 one, with the error set, when the bytes are no image.
        public Texture2D texture
        {
            get
            {
                Texture2D tex = new Texture2D(1, 1);
                if (!tex.LoadImage(m_bytes) && m_error == null) m_error = "Failed to decode the image from " + m_url;
                return tex;
            }
        }

        public override bool keepWaiting { get { return false; } }

        public void Dispose() { }
    }
}
