// The host: plays the Unity player's part and no more. It makes a scene's root objects from its view
// (src/Assets/Resources/Scenes/<scene>.view), runs the frames (Awake as objects are made, Start before the
// first Update, Update, coroutines and OnGUI every frame, the deferred Destroy calls, OnApplicationQuit at the
// end) and hands the user's commands to the engine, one a line:
//   click <object>        pointer down, up and click on an active object, by name or by the end of its path
//                         (<object>#n: the n-th of the objects of that name, in the order show lists them)
//   key <KeyCode> [down|up] a key pressed for one frame, then released ("key Escape" is the Cancel button);
//                         down: pressed and held until "key <KeyCode> up"
//   tap <x> <y> [down|up] a touch (and the mouse) at a screen point, down for a frame, then up; down: held
//                         until "tap <x> <y> up", which releases it there
//   drag <x> <y> <x2> <y2> a touch that goes down at one point, moves to the other and goes up there
//   type <object> <text>  text typed into an InputField, then its end of editing
//   slide <object> <value> a Slider dragged to a value
//   choose <object> <option> the option of a Dropdown with that text chosen from its list
//   wait <seconds>        the frames of that much time
//   show                  the current stage, the active texts, input fields, sliders, toggles and buttons on screen,
//                         and the active images (UI Image, SpriteRenderer) that have a sprite, with its name
//   quit                  the end of the program
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityPlayer
{
    public class Host : MarshalByRefObject
    {
        public const float frameTime = 1f / 30;

        public bool quit { get { return m_quit; } }
        bool m_quit;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        // Loads the game's scripts and makes the scene's objects; scenes joined by '+' are loaded together, in
        // their order (as Unity's additive loading). The first frame runs at once.
        public void start(string scene, string persistentDataPath)
        {
            Assembly.Load("Assembly-CSharp");
            if (persistentDataPath != null) Application.persistentDataPath = persistentDataPath;
            foreach (string name in scene.Split('+'))
            {
                GameObject[] roots = UnityEngine.Resources.loadView("Scenes/" + name);
                if (roots == null) throw new ArgumentException("no scene view Scenes/" + name + " under " + Application.dataPath + "/Resources");
                Cloner.instantiateAll(roots);
            }
            frames(1);
        }

        public void frames(int count)
        {
            for (int i = 0; i < count && !m_quit; i++)
            {
                Engine.frame(frameTime);
                Input.endFrame();
                if (Engine.quitRequested) end();
            }
        }

        void end()
        {
            if (m_quit) return;
            m_quit = true;
            Engine.quit();
        }

        // Runs code of the caller's inside the game's domain (for tests); the result must be serializable.
        public object invoke(Delegate code, object[] args)
        {
            return code.DynamicInvoke(args);
        }

        public string run(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || m_quit) return "";
            try
            {
                return command(words[0], words.Skip(1).ToArray(), line.Trim());
            }
            catch (ArgumentException e)
            {
                return "error: " + e.Message + "\n";
            }
        }

        string command(string name, string[] args, string line)
        {
            switch (name)
            {
                case "click":
                    {
                        GameObject go = find(rest(line, 1));
                        EventSystem.click(go, EventSystem.screenCenter(go));
                        frames(1);
                        return "";
                    }
                case "key":
                    {
                        KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), args[0], true);
                        string hold = args.Length > 1 ? args[1] : "";
                        if (hold != "up")
                        {
                            Input.pressKey(key);
                            frames(1);
                        }
                        if (hold == "down") return "";
                        Input.releaseKey(key);
                        frames(1);
                        return "";
                    }
                case "tap":
                    {
                        Vector2 p = new Vector2(number(args, 0), number(args, 1));
                        string hold = args.Length > 2 ? args[2] : "";
                        if (hold != "up") press(p);
                        if (hold != "down") release(p);
                        return "";
                    }
                case "drag":
                    {
                        Vector2 a = new Vector2(number(args, 0), number(args, 1)), b = new Vector2(number(args, 2), number(args, 3));
                        press(a);
                        for (int i = 1; i <= 10; i++)
                        {
                            Vector2 p = Vector2.Lerp(a, b, i / 10f);
                            Input.moveTouch(0, p);
                            EventSystem.pointerAt(p);
                            frames(1);
                        }
                        release(b);
                        return "";
                    }
                case "type":
                    {
                        if (args.Length < 1) throw new ArgumentException("type <object> <text>");
                        InputField field = find(args[0]).GetComponent<InputField>();
                        if (field == null) throw new ArgumentException(args[0] + " is no input field");
                        string text = rest(line, 2);
                        field.text = text;
                        // the end of editing comes from the event system, which logs a handler's exception, as Unity does
                        try { field.onEndEdit.Invoke(text); }
                        catch (Exception e) { Debug.LogException(e); }
                        frames(1);
                        return "";
                    }
                case "slide":
                    {
                        if (args.Length < 2) throw new ArgumentException("slide <object> <value>");
                        Slider slider = find(args[0]).GetComponent<Slider>();
                        if (slider == null) throw new ArgumentException(args[0] + " is no slider");
                        slider.value = number(args, 1);
                        frames(1);
                        return "";
                    }
                case "choose":
                    {
                        if (args.Length < 2) throw new ArgumentException("choose <object> <option>");
                        Dropdown dropdown = find(args[0]).GetComponent<Dropdown>();
                        if (dropdown == null) throw new ArgumentException(args[0] + " is no dropdown");
                        string option = rest(line, 2);
                        int index = dropdown.options.FindIndex(o => o.text == option);
                        if (index < 0) throw new ArgumentException("no option " + option);
                        dropdown.value = index;
                        frames(1);
                        return "";
                    }
                case "wait":
                    frames(Mathf.Max(1, Mathf.RoundToInt(number(args, 0) / frameTime)));
                    return "";
                case "show":
                    return show();
                case "quit":
                    end();
                    return "";
            }
            throw new ArgumentException("unknown command " + name);
        }

        // A touch goes down at a screen point: the game sees it in the next frame, and the UI under it is pressed.
        void press(Vector2 p)
        {
            Input.beginTouch(0, p);
            EventSystem.pointerAt(p);
            EventSystem.pointerDown(EventSystem.raycastUI(p), p);
            frames(1);
        }

        void release(Vector2 p)
        {
            Input.endTouch(0);
            EventSystem.pointerUp(EventSystem.raycastUI(p), p);
            frames(1);
        }

        static float number(string[] args, int i)
        {
            float v;
            if (i >= args.Length || !float.TryParse(args[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                throw new ArgumentException("a number is missing");
            return v;
        }

        static string rest(string line, int skipWords)
        {
            string s = line;
            for (int i = 0; i < skipWords; i++)
            {
                s = s.TrimStart();
                int sp = s.IndexOf(' ');
                s = sp < 0 ? "" : s.Substring(sp + 1);
            }
            return s.Trim();
        }

        static string path(GameObject go)
        {
            string p = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) p = t.name + "/" + p;
            return p;
        }

        // An active object by its name or by the end of its path, the last made first (what is on top);
        // "name#n" is the n-th of those, in the order show lists them.
        static GameObject find(string name)
        {
            if (name.Length == 0) throw new ArgumentException("which object?");
            int hash = name.LastIndexOf('#'), n;
            if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out n)) n = 0;
            else name = name.Substring(0, hash);
            GameObject[] found = Engine.liveObjects().Where(o => o.activeInHierarchy)
                .Where(o => o.name == name || ("/" + path(o)).EndsWith("/" + name, StringComparison.Ordinal)).ToArray();
            GameObject go = n == 0 ? found.LastOrDefault() : n <= found.Length ? found[n - 1] : null;
            if (go == null) throw new ArgumentException("no active object " + name);
            return go;
        }

        string show()
        {
            StringBuilder sb = new StringBuilder();
            List<GameObject> live = Engine.liveObjects().Where(o => o.activeInHierarchy).ToList();
            string stages = string.Join(" ", live.Where(o => o.GetComponents<Component>().Any(c => isStage(c.GetType()))).Select(o => o.name).ToArray());
            sb.Append("stage: ").Append(stages).Append('\n');
            foreach (GameObject go in live)
            {
                Text text = go.GetComponent<Text>();
                InputField input = go.GetComponent<InputField>();
                if (input != null) sb.Append("input ").Append(path(go)).Append(": ").Append(input.text).Append('\n');
                else if (text != null && text.enabled && !string.IsNullOrEmpty(text.text) && go.GetComponentInParent<InputField>() == null)
                    sb.Append("text ").Append(path(go)).Append(": ").Append(text.text.Replace("\n", "\\n")).Append('\n');
                Slider slider = go.GetComponent<Slider>();
                Toggle toggle = go.GetComponent<Toggle>();
                if (slider != null) sb.Append("slider ").Append(path(go)).Append(": ").Append(slider.value.ToString(CultureInfo.InvariantCulture)).Append('\n');
                else if (toggle != null) sb.Append("toggle ").Append(path(go)).Append(": ").Append(toggle.isOn ? "on" : "off").Append('\n');
                else if (go.GetComponent<Selectable>() != null || go.GetComponent<EventTrigger>() != null)
                    sb.Append("button ").Append(path(go)).Append('\n');
                Image image = go.GetComponent<Image>();
                SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
                Sprite sprite = image != null && image.enabled ? image.sprite : renderer != null && renderer.enabled ? renderer.sprite : null;
                if (sprite != null) sb.Append("image ").Append(path(go)).Append(": ").Append(sprite.name).Append('\n');
            }
            return sb.ToString();
        }

        // The game's stages are the scripts derived from a class named Stage (StageManager.Stage).
        static bool isStage(Type t)
        {
            for (Type b = t.BaseType; b != null; b = b.BaseType)
                if (b.Name == "Stage") return true;
            return false;
        }
    }
}
