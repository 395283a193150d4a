/*
 * Runs the settings panel. Its sliders and toggle feed the shared GameWorldManager system config
 * (audio volumes, UI and horizon zoom, the new-game guide flag), and the values persist in an
 * INI-style config.ini under the save-data path. init must run first: it caches the zoom slider
 * limits, pushes the current control values into the config, loads the file or falls back to
 * defaults through set, and then closes the panel, which writes the file. open pauses game time
 * and close resumes it. The on* handlers copy each control's value into the config and its label.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

public class GameSetting : MonoBehaviour {

    //UI组件
    public Text uiTextVersion;
    public Text uiTextBgm;
    public Text uiTextSoundEffect;
    public Text uiTextUIZoom;
    public Text uiTextHorizonZoom;

    public Slider uiSliderBgm;
    public Slider uiSliderSoundEffect;
    public Slider uiSliderUIZoom;
    public Slider uiSliderHorizonZoom;

    public Toggle uiToggleGameGuide;

    private float m_uiZoomMinRate;
    private float m_uiZoomMaxRate;
    private float m_horizonZoomMinRate;
    private float m_horizonZoomMaxRate;
    private CanvasScaler m_canvasScaler;

    private bool m_opened;
    public bool opened { get { return m_opened; } }

    private bool m_reviewGameGuideFlag;

    //时间系统管理对象
    private GameWorldManager m_world;

    //初始化
    void Awake () 
    {
        m_world = GameWorldManager.instance;
        uiTextVersion.text = MainGame.instance.versionText;
        m_canvasScaler = GetComponent<CanvasScaler>();
        // Dividing by 1.3 gives about 1477×831, so this panel is drawn 1.3 times larger than at a
        // 1920×1080 reference. This scale is fixed and does not follow ui_zoomRate.
        m_canvasScaler.referenceResolution = new Vector2(1920, 1080)/1.3f;
    }

    void Start()
    {

    }

    void Update ()
    {

    }

    public void init()
    {
        // The zoom limits come from the sliders' own ranges, so set and load clamp values to what
        // the sliders accept. They must be cached before set or load clamps against them.
        m_uiZoomMinRate = uiSliderUIZoom.minValue;
        m_uiZoomMaxRate = uiSliderUIZoom.maxValue;
        m_horizonZoomMinRate = uiSliderHorizonZoom.minValue;
        m_horizonZoomMaxRate = uiSliderHorizonZoom.maxValue;

        // Pushes the inspector-set control values into the config first, so the config matches the
        // UI even when no file is read.
        onSpeedChanged();
        onBgmChanged();
        onSoundEffectChanged();
        onUIZoomChanged();
        onHorizonZoomChanged();
        onSpeedUpBottomChanged();
        onGameGuideChanged();

        // load returns false only when the file does not exist. In that case a UI zoom of 1.3 and
        // a horizon zoom of 0.7 are applied, with the guide turned on.
        if (!load(DataPathManager.saveData + "config.ini"))
        {
            set(1.3f, 0.7f, true, true);
        }

        // close also hides the panel, unpauses and saves, so the first run ends up creating
        // config.ini.
        close();
    }

    /// <summary>
    /// Re-applies the current control values to the config without touching the file.
    /// </summary>
    public void reset()
    {
        onSpeedChanged();
        onBgmChanged();
        onSoundEffectChanged();
        onUIZoomChanged();
        onHorizonZoomChanged();
        onSpeedUpBottomChanged();
        onGameGuideChanged();
    }

    /// <summary>
    /// Clamps both zoom values into the cached slider ranges, then calls the handlers directly so
    /// the config, the labels and the camera scale follow the new values.
    /// </summary>
    public void set(float uiZoom, float horizonZoom, bool speedUpBottom, bool gameGuide)
    {
        uiSliderUIZoom.value = Func.getValueInRange(uiZoom, m_uiZoomMinRate, m_uiZoomMaxRate);
        uiSliderHorizonZoom.value = Func.getValueInRange(horizonZoom, m_horizonZoomMinRate, m_horizonZoomMaxRate);
        uiToggleGameGuide.isOn = gameGuide;

        onUIZoomChanged();
        onHorizonZoomChanged();
        onSpeedUpBottomChanged();
        onGameGuideChanged();
    }

    public void open()
    {
        // Clearing the flag lets a guide review start again each time the panel opens.
        m_reviewGameGuideFlag = false;
        m_opened = true;
        m_world.system.pause = true;
        // Besides pausing, this resets the game-time rate to normal speed while the panel is open.
        m_world.system.rate_gameTime = 1.0f;
        gameObject.SetActive(true);
    }

    public void close()
    {
        gameObject.SetActive(false);
        m_world.system.pause = false;
        m_opened = false;

        // Every close writes the whole config file, even when nothing changed.
        save(DataPathManager.saveData + "config.ini");
    }

    public void onSpeedChanged()
    {

    }

    public void onBgmChanged()
    {
        // The slider is snapped to a whole number first, and 0..10 maps to volume 0.0..1.0; for
        // example 7 gives 0.7.
        int v = (int)_reviseSlider(uiSliderBgm);

        m_world.system.audio_BgmVolume = v / 10.0f;
        uiTextBgm.text = v.ToString();
    }

    public void onSoundEffectChanged()
    {
        int v = (int)_reviseSlider(uiSliderSoundEffect);

        m_world.system.audio_SoundEffectVolume = v / 10.0f;
        uiTextSoundEffect.text = v.ToString();
    }

    public void onUIZoomChanged()
    {
        m_world.system.ui_zoomRate = uiSliderUIZoom.value;
        // The label shows one decimal, e.g. 1.26 displays as "1.3".
        uiTextUIZoom.text = Math.Round(m_world.system.ui_zoomRate, 1).ToString(); 
    }

    public void onHorizonZoomChanged()
    {
        m_world.system.horizon_zoomRate = uiSliderHorizonZoom.value;
        uiTextHorizonZoom.text = Math.Round(m_world.system.horizon_zoomRate, 1).ToString();
        // Horizon zoom is also applied to the main camera at once, not only stored.
        MainGame.instance.setMainCameraScale(m_world.system.horizon_zoomRate);
    }

    public void onSpeedUpBottomChanged()
    {

    }

    public void onGameGuideChanged()
    {
        m_world.system.ui_newGameGuide = uiToggleGameGuide.isOn;
    }

    public void onReviewGameGuide()
    {
        // Stops a second guide from spawning while one is still playing. The flag is cleared by
        // the guide's end callback or by open.
        if (m_reviewGameGuideFlag)
        {
            return;
        }
        m_reviewGameGuideFlag = true;

        GameGuideUI ui = PrefabFactory.instance.create<GameGuideUI>(DataPathManager.resPrefabLoadPath + "UI/GameGuide");
        ui.onEndedEvent += new GameGuideUI.onEnded(_onReviewGameGuideEnded);
        ui.play();
    }

    private void _onReviewGameGuideEnded()
    {
        m_reviewGameGuideFlag = false;
    }

    public void onBackButtonClicked()
    {
        close();
    }

    public void onExitButtonClicked()
    {
        // Saves here because this path quits without going through close.
        save(DataPathManager.saveData + "config.ini");
        Application.Quit();
    }

    private float _reviseSlider(Slider sl)
    {
        int val = (int)sl.value;
        // Rounds half up for non-negative values: 6.5 becomes 7 and 6.49 becomes 6. Writing the
        // result back snaps the slider itself, so the saved value is a whole number.
        sl.value = sl.value - val >= 0.5f ? val+1 : val;
        return sl.value;
    }

    //存储游戏设置到指定档案路径文件中
    public void save(string filename)
    {
        FileInfo fileInfo = new FileInfo(filename);
        // FileMode.Create creates the file or overwrites it, so each save rewrites the full
        // config.
        FileStream fs = fileInfo.Open(FileMode.Create);
        fs.SetLength(0);
        StreamWriter sw = new StreamWriter(fs);

        // The format is one [System] header followed by "key = value" lines. load splits on '='
        // and spaces, so this spacing parses back.
        sw.WriteLine("[System]");
        sw.WriteLine("bgm = " + uiSliderBgm.value);
        sw.WriteLine("soundEffect = " + uiSliderSoundEffect.value);
        sw.WriteLine("uiZoom = " + uiSliderUIZoom.value);
        sw.WriteLine("horizonZoom = " + uiSliderHorizonZoom.value);
        // Booleans are stored as 1 or 0.
        sw.WriteLine("speedUpBottom = " + (m_world.system.ui_speedUpBottom?1:0).ToString());
        sw.WriteLine("gameGuide = " + (m_world.system.ui_newGameGuide ? 1 : 0).ToString());

        sw.Close();
        sw.Dispose();
        fs.Close();
        fs.Dispose();
    }

    //读取游戏设置
    public bool load(string filename)
    {
        // A missing file is the only case that returns false, which makes init apply the defaults.
        if (!File.Exists(filename))
        {
            return false;
        }

        FileStream fs = File.OpenRead(filename);
        StreamReader sr = new StreamReader(fs);

        // The outer loop skips lines until it meets the exact "[System]" header.
        while (true)
        {
            string title = sr.ReadLine();
            if (title == "[System]")
            {
                while (true)
                {
                    string dataLine = sr.ReadLine();
                    // Keys are matched by substring, and the first matching branch wins for each
                    // line.
                    if (dataLine.Contains("bgm") && dataLine.Contains("="))
                    {
                        // For example, "bgm = 7" splits into ["bgm", "7"], so d[1] holds the
                        // value.
                        string[] d = dataLine.Split(new char[] { '=', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (d.Length >= 2)
                        {
                            // Convert.ToInt32 throws FormatException on non-integer text. Saved
                            // bgm values are whole numbers because of _reviseSlider.
                            int v = Convert.ToInt32(d[1]);
                            // Clamped to the 0..10 volume range before it is assigned.
                            uiSliderBgm.value = Func.getValueInRange(v, 0, 10);
                        }
                    }
                    else if (dataLine.Contains("soundEffect") && dataLine.Contains("="))
                    {
                        string[] d = dataLine.Split(new char[] { '=', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (d.Length >= 2)
                        {
                            int v = Convert.ToInt32(d[1]);
                            uiSliderSoundEffect.value = Func.getValueInRange(v, 0, 10);
                        }
                    }
                    else if (dataLine.Contains("uiZoom") && dataLine.Contains("="))
                    {
                        string[] d = dataLine.Split(new char[] { '=', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (d.Length >= 2)
                        {
                            float v = Convert.ToSingle(d[1]);
                            uiSliderUIZoom.value = Func.getValueInRange(v, m_uiZoomMinRate, m_uiZoomMaxRate);
                        }
                    }
                    else if (dataLine.Contains("horizonZoom") && dataLine.Contains("="))
                    {
                        string[] d = dataLine.Split(new char[] { '=', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (d.Length >= 2)
                        {
                            float v = Convert.ToSingle(d[1]);
                            uiSliderHorizonZoom.value = Func.getValueInRange(v, m_horizonZoomMinRate, m_horizonZoomMaxRate);
                        }
                    }
                    else if (dataLine.Contains("gameGuide") && dataLine.Contains("="))
                    {
                        string[] d = dataLine.Split(new char[] { '=', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (d.Length >= 2)
                        {
                            // Any nonzero number turns the guide on.
                            bool v = Convert.ToInt32(d[1]) == 0 ? false : true;
                            uiToggleGameGuide.isOn = v;
                        }
                    }

                    // The inner loop ends at the end of the stream or at a line holding a bracket,
                    // which is taken as the next section. Such a line has already been tested
                    // against the keys above.
                    if (sr.EndOfStream || dataLine.Contains("[") || dataLine.Contains("]"))
                    {
                        break;
                    }
                }
            }

            // Stops scanning once the reader reaches the end, whether or not a section was found.
            if (sr.EndOfStream)
            {
                break;
            }
        }

        sr.Close();
        sr.Dispose();
        fs.Close();
        fs.Dispose();

        // Returns true whenever the file existed, even if no [System] section or key was found.
        // Controls that are not listed keep their current values.
        return true;
    }
}
