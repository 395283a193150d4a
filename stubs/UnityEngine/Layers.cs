// Stand-in for the Unity engine: sorting layers and layers, as the project's settings would define them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct SortingLayer
    {
        // In drawing order: "Default", then the layers the game names. The host may add more.
        static readonly List<SortingLayer> s_layers = new List<SortingLayer>();

        int m_Id;
        string m_Name;

        static SortingLayer()
        {
            define("Default");
            define("System");
        }

        public int id { get { return m_Id; } }
        public string name { get { return m_Name; } }
        public int value { get { return GetLayerValueFromID(m_Id); } }

        public static SortingLayer[] layers { get { return s_layers.ToArray(); } }

        // Unity's ids are arbitrary numbers; here "Default" is 0 and the others a hash of the name.
        internal static int define(string name)
        {
            int i = s_layers.FindIndex(l => l.m_Name == name);
            if (i >= 0) return s_layers[i].m_Id;
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            int id = name == "Default" ? 0 : (int)(h | 1);
            s_layers.Add(new SortingLayer { m_Id = id, m_Name = name });
            return id;
        }

        public static int NameToID(string name)
        {
            return s_layers.Where(l => l.m_Name == name).Select(l => l.m_Id).FirstOrDefault();
        }

        public static string IDToName(int id)
        {
            return s_layers.Where(l => l.m_Id == id).Select(l => l.m_Name).FirstOrDefault() ?? "<unknown layer>";
        }

        public static int GetLayerValueFromID(int id)
        {
            return System.Math.Max(0, s_layers.FindIndex(l => l.m_Id == id));
        }

        public static int GetLayerValueFromName(string name)
        {
            return System.Math.Max(0, s_layers.FindIndex(l => l.m_Name == name));
        }

        public static bool IsValid(int id)
        {
            return s_layers.Any(l => l.m_Id == id);
        }
    }

    public struct LayerMask
    {
        // Unity's built-in layers, and the user layers the game names (from 8 on).
        static readonly string[] s_names = new string[32];

        int m_Mask;

        static LayerMask()
        {
            s_names[0] = "Default";
            s_names[1] = "TransparentFX";
            s_names[2] = "Ignore Raycast";
            s_names[4] = "Water";
            s_names[5] = "UI";
            s_names[8] = "MainLight";
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(s_names, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer < 0 || layer > 31 ? "" : s_names[layer] ?? "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

        // For the host: names a user layer (8 to 31).
        internal static void define(int layer, string name)
        {
            s_names[layer] = name;
        }
    }
}
