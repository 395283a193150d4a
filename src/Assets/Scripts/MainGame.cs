/*
 * Boots and runs one game session as a stage manager. At start it loads data tables, the logic
 * manager, the world manager and the settings panel. Each frame it toggles settings on Cancel,
 * copies the music volume and turns the player's age or survival into a pending end flag.
 * startGame, endGame, endGameDead and exit switch between the startup and in-game stages and
 * subscribe or release player value handlers. Progress is kept in one XML save file holding game
 * time, the player, the NPCs and per-scene TempData; m_tempDatas is shared by createNewData,
 * loadGameData and the XML save and load methods, all keyed by scene name.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections.Generic;

public class MainGame : StageManager
{
    /// <summary>
    /// Each table load in _onInit is given Null from this enum.
    /// </summary>
    public enum Language
    {
        Chinese,
        English,
        Null,
    }

    /// <summary>
    /// Set true only by loadGameData after every scene has received its TempData, and set back to
    /// false by createNewData.
    /// </summary>
    bool m_isLoadSaveData = false;
    public override string sName { get { return "MainGame"; } }

    /// <summary>
    /// Assigned in Awake; the instance getter reads it.
    /// </summary>
    private static MainGame m_instance;
    [HideInInspector]
    public Vector2 camSize { get { return m_camSize; } }
    public AudioPlayer audioPlayer { get { return m_audioPlayer; } }

    [Header("初始提示")]
    public GameAside startupAside;
    [Header("结束提示")]
    public GameAside endAside;
    [Header("死亡提示")]
    public GameAside deathAside;

    /// <summary>
    /// Each registerOnGameDataLoadedEvent call adds the delegate to this multicast event, so
    /// registering the same method twice puts it in the list twice.
    /// </summary>
    public delegate void onGameDataLoaded();
    private event onGameDataLoaded _onGameDataLoadedEvent;
    public void registerOnGameDataLoadedEvent(onGameDataLoaded del)
    {
        _onGameDataLoadedEvent += del;
    }

    /// <summary>
    /// In startGame, the startup aside is shown only when this is on and the game is new rather
    /// than loaded.
    /// </summary>
    public bool OnOffTextList;

    public GameSetting gameSetting { get { return m_setting; } }

    public Language language = Language.Chinese;

    private string m_basePath = "Prefabs/Scenes/";

    public string versionText;

    /// <summary>
    /// Returns the component that registered itself in Awake, and constructs a MainGame with new
    /// only if nothing has registered yet.
    /// </summary>
    public static MainGame instance
    {
        get
        {
            if(m_instance == null)
            {
                m_instance = new MainGame();
            }

            return MainGame.m_instance;
        }
    }

    /// <summary>
    /// Looks the component up on every access, so it returns null when none is attached to this
    /// GameObject.
    /// </summary>
    public TouchEventManager touchEventManager
    {
        get
        {
            return this.GetComponent<TouchEventManager>();
        }
    }

    AudioPlayer m_audioPlayer;
    Camera m_mainCamera;
    GameWorldManager m_worldManager;
    GameSetting m_setting;
    Vector2 m_camSize;
    /// <summary>
    /// Pending end of the session: 0 means none, 1 means death (endGame(true)) and 2 means the age
    /// end (endGame(false)). _onUpdate sets it and acts on it on the following frame.
    /// </summary>
    int m_endFlag = 0;
    /// <summary>
    /// Volumes captured in startGame before the intro aside mutes them; _onNewGameAsideEnded writes
    /// them back.
    /// </summary>
    float m_defaultSoundVolume;
    float m_defaultEffectVolume;

    /// <summary>
    /// Scene name to that scene's TempData. It is filled by createNewData or xml_loadGameData, read
    /// by loadGameData and written out by xml_saveGameData.
    /// </summary>
    Dictionary<string, TempData> m_tempDatas = new Dictionary<string, TempData>();

    [HideInInspector]
    public bool isLoadSaveData { get { return m_isLoadSaveData; } }

    /// <summary>
    /// Per-scene bag of object name to value. On save, each value is written with XmlSerializer
    /// along with its type's FullName, so it must be a type XmlSerializer can handle and
    /// Type.GetType can find again.
    /// </summary>
    public class TempData
    {
        public Dictionary<string, object> datas = new Dictionary<string, object>();
    }

    /// <summary>
    /// Unity runs every Awake before any Start, so components that read instance in their Start get
    /// this object.
    /// </summary>
    void Awake()
    {
        MainGame.m_instance = this;
        m_audioPlayer = this.GetComponent<AudioPlayer>();
    }

    // Use this for initialization
    void Start ()
    {
        init();
    }
    
    // Update is called once per frame
    void Update ()
    {
        update(Time.deltaTime);
    }
    
    bool _initCh()
    {

        return true;
    }

    bool _initEn()
    {
        

        return true;
    }

    /// <summary>
    /// Sets half-extents from the orthographic size. For example, scale 2 gives size 10.8; on a
    /// 1920x1080 view the aspect is 1.777, so m_camSize is (19.2, 10.8). The camera then recentres
    /// on the player, clamped to the scene. It needs m_mainCamera, which is set in _onInit.
    /// </summary>
    public void setMainCameraScale(float scale)
    {
        m_mainCamera.orthographicSize = 5.4f * scale;
        m_camSize.y = m_mainCamera.orthographicSize;
        float aspect = (float)m_mainCamera.pixelWidth / (float)m_mainCamera.pixelHeight;
        m_camSize.x = m_camSize.y * aspect;
        GameScene currentScene = m_worldManager.sceneManager.currentScene;
        if (currentScene != null)
        {
            this.m_mainCamera.transform.position = revisePosWithCamera(m_worldManager.player.transform.position);
        }
    }

    public void setNewGameGuideEnabled(bool enabled)
    {
        m_setting.uiToggleGameGuide.isOn = enabled;
        m_setting.onGameGuideChanged();
    }

    /// <summary>
    /// Moves the camera to p but keeps the view inside the current scene's rectangle, and keeps the
    /// camera's own z. Example: offset (0,0), size (40,20) and camSize.x 9.6 give mapRight 20; p.x
    /// 15 fails the right check and becomes 10.4. If the scene is narrower than the view, the left
    /// (or bottom) check runs last and wins.
    /// </summary>
    public Vector3 revisePosWithCamera(Vector3 p)
    {
        GameScene gameScene = m_worldManager.sceneManager.currentScene;
        // With no current scene there is nothing to clamp against, so the origin is returned.
        if (gameScene == null)
            return Vector3.zero;

        float mapTop = gameScene.offset.y + gameScene.size.y * 0.5f;
        float mapBot = gameScene.offset.y - gameScene.size.y * 0.5f;
        float mapRight = gameScene.offset.x + gameScene.size.x * 0.5f;
        float mapLeft = gameScene.offset.x - gameScene.size.x * 0.5f;
        Vector3 camPos = Camera.main.transform.position;
        camPos.x = p.x;
        camPos.y = p.y;
        if (camPos.x + camSize.x > mapRight){camPos.x = mapRight - camSize.x;}
        if (camPos.x - camSize.x < mapLeft){camPos.x = mapLeft + camSize.x;}
        if (camPos.y + camSize.y > mapTop) { camPos.y = mapTop - camSize.y; }
        if (camPos.y - camSize.y < mapBot) { camPos.y = mapBot + camSize.y; }
        return camPos;
    }

    /// <summary>
    /// Any step that returns false stops init, and later steps such as settings, GameWorld,
    /// BuffFactory and the event manager are not run.
    /// </summary>
    protected override bool _onInit()
    {
        // Comes first because every table path below is built from DataPathManager fields.
        DataPathManager.init();

        TableDataManager<TBL_Action>.instance.load(DataPathManager.tbls + "Action.tbl", Language.Null);
        TableDataManager<TBL_AttributeFunction>.instance.load(DataPathManager.tbls + "AttributeFunction.tbl", Language.Null);
        TableDataManager<TBL_ConditionFunction>.instance.load(DataPathManager.tbls + "ConditionFunction.tbl", Language.Null);
        // Loads a second file into the same TableDataManager<TBL_ConditionFunction> as the line
        // above.
        TableDataManager<TBL_ConditionFunction>.instance.load(DataPathManager.tbls + "ConditionFunctionBuffRemove.tbl", Language.Null);
        TableDataManager<TBL_HumanAgeRate>.instance.load(DataPathManager.tbls + "HumanAgeRate.tbl", Language.Null);
        TableDataManager<TBL_Event>.instance.load(DataPathManager.tbls + "Event.tbl", Language.Null);
        TableDataManager<TBL_EventList>.instance.load(DataPathManager.tbls + "EventList.tbl", Language.Null);
        TableDataManager<TBL_Reaction>.instance.load(DataPathManager.tbls + "ReAction.tbl", Language.Null);
        TableDataManager<TBL_Buff>.instance.load(DataPathManager.tbls + "Buff.tbl", Language.Null);
        TableDataManager<TBL_AutoMotion>.instance.load(DataPathManager.tbls + "NpcAi.tbl", Language.Null);
        TableDataManager<TBL_Item>.instance.load(DataPathManager.tbls + "Item.tbl", Language.Null);
        TableDataManager<TBL_Skill>.instance.load(DataPathManager.tbls + "Skill.tbl", Language.Null);
        TableDataManager<TBL_ZealReaction>.instance.load(DataPathManager.tbls + "ZealReAction.tbl", Language.Null);
        TableDataManager<TBL_ZealRevise>.instance.load(DataPathManager.tbls + "ZealRevise.tbl", Language.Null);
        TableDataManager<TBL_HumanRealTimeUpdater>.instance.load(DataPathManager.tbls + "HumanRealTimeUpdater.tbl", Language.Null);
        PrefabFactory.instance.load();

        // Rebuilds the item table with scaled times and stores it back with setTbls. Because each
        // item is assigned back into the new dictionary, the scaling holds whether TBL_Item is a
        // struct or a class.
        Dictionary<int, TBL_Item> itemTbls = new Dictionary<int, TBL_Item>();
        Dictionary<int, TBL_Item> itemOriTbls = TableDataManager<TBL_Item>.instance.getTbls(0);
        foreach (int key in itemOriTbls.Keys)
        {
            TBL_Item item = itemOriTbls[key];
            item.Time *= 60; // 因为分钟制的存在且到数据层，所以要在配置文件中把时间*60
            itemTbls[key] = item;
        }
        TableDataManager<TBL_Item>.instance.setTbls(itemTbls, 0);

        m_mainCamera = Camera.main;
        Vector2 wh = new Vector2();
        wh.x = m_mainCamera.pixelWidth;
        wh.y = m_mainCamera.pixelHeight;
        // For an orthographic camera centred at the origin, the world point of the top-right pixel
        // equals the half-width and half-height. setMainCameraScale later replaces this value with
        // exact figures.
        m_camSize = m_mainCamera.ScreenToWorldPoint(wh);

        var la = GameLogic.LogicManager.instance;
        la.init();
        // The method-extension config is read from StreamingAssets/Config.
        la.loadLobjMethodEx(Application.streamingAssetsPath + "/Config/" + "LobjMethodEx.cfg");

        // Searches this object and its children; if none is found, it logs and init fails.
        m_worldManager = this.GetComponentInChildren<GameWorldManager>();
        if (m_worldManager == null)
        {
            Debug.LogError("Not found GameWorldManager!!!");
            return false;
        }

        if (!m_worldManager.init())
        {
            return false;
        }

        // The settings panel is built from a resource prefab. If the prefab is missing, init fails
        // before m_setting.init would run.
        m_setting = PrefabFactory.instance.create<GameSetting>(DataPathManager.resPrefabLoadPath + "Modules/GameSetting");
        if (m_setting == null)
        {
            return false;
        }
        m_setting.init();

        GameWorld.init();
        BuffFactory.instance.init();
        // Hands over the variable dictionary from GameWorld.Logic, which is read only after
        // GameWorld.init above.
        ExpressionCalculator.setVarObjDict(GameWorld.Logic.logicVariateDist);

        ZealTblDataManager.instance.init();
        la.loadDicts(DataPathManager.dict);
        this.m_worldManager.eventManager.init();

        return true;
    }

    protected override void _onRelease()
    {
        
    }

    /// <summary>
    /// Cancel toggles the settings panel, and the world's music volume is copied into the audio
    /// player every frame.
    /// </summary>
    protected override void _onUpdate(float deltaTime)
    {

        if(Input.GetButtonDown("Cancel"))
        {
            if(m_setting.opened)
            {
                m_setting.close();
            }
            else
            {
                m_setting.open();
            }
        }

        m_audioPlayer.volumeSystemRate = m_worldManager.system.audio_BgmVolume;

        // A flag set on an earlier frame is acted on here, so the session ends one frame after the
        // condition was seen.
        if (m_endFlag > 0)
        {
            endGame(m_endFlag == 1);
        }
        else
        {
            // Only checked while the in-game stage is active. Survival is tested after age, so
            // when age reaches 12 and survival is at or below 0 on the same frame, the flag
            // becomes 1 and death wins.
            if (m_currentStage is GameSceneStage)
            {
                if (m_worldManager.player.info.Age.value >= 12)
                {
                    m_endFlag = 2;
                }
                if (m_worldManager.player.info.Survival.value <= 0)
                {
                    m_endFlag = 1;
                }
            }
        }
    }

    /// <summary>
    /// Empty handler attached to Age by _registerPlayerNotify.
    /// </summary>
    void _onPlayerAgeChanged(double add)
    {

    }

    /// <summary>
    /// Empty handler attached to Survival by _registerPlayerNotify.
    /// </summary>
    void _onPlayerSurvivalChanged(double add)
    {

    }

    protected override void _onPause()
    {

    }

    protected override void _onResume()
    {

    }

    protected override void _onQuit()
    {
        
    }

    /// <summary>
    /// Subscribed in startGame and removed in endGame and endGameDead, so each session holds one
    /// subscription per value.
    /// </summary>
    void _registerPlayerNotify()
    {
        m_worldManager.player.info.Age.onValueChangedEvent += _onPlayerAgeChanged;
        m_worldManager.player.info.Survival.onValueChangedEvent += _onPlayerSurvivalChanged;
    }

    void _releasePlayerNotify()
    {
        m_worldManager.player.info.Age.onValueChangedEvent -= _onPlayerAgeChanged;
        m_worldManager.player.info.Survival.onValueChangedEvent -= _onPlayerSurvivalChanged;
    }
    /// <summary>
    /// Captures the current volumes before anything mutes them, resets the settings panel and
    /// enters the in-game stage. It then passes true to onGameStart for a new game and false for a
    /// loaded one.
    /// </summary>
    public void startGame(bool isLoad = false)
    {
        m_defaultSoundVolume = m_worldManager.system.audio_BgmVolume;
        m_defaultEffectVolume = m_worldManager.system.audio_SoundEffectVolume;
        
        m_setting.reset();


        this.changeStage("GameSceneStage");

        if(!isLoad && OnOffTextList)
        {
            // createAside returns null when startupAside is unassigned, so in that case no aside
            // appears and the volumes stay unchanged.
            GameAside aTmp = createAside(startupAside);
            if (aTmp != null)
            {
                aTmp.registerAsideEvent(this._onNewGameAsideEnded);
                // Both volumes stay at zero until the aside ends and _onNewGameAsideEnded restores
                // the captured values.
                m_worldManager.system.audio_BgmVolume = 0;
                m_worldManager.system.audio_SoundEffectVolume = 0;
            }
        }

        m_worldManager.onGameStart(!isLoad);
        _registerPlayerNotify();
    }

    public void endGame(bool isDead = false)
    {
        // Cleared first so _onUpdate does not fire the end again on the next frame.
        m_endFlag = 0;
        _releasePlayerNotify();

        m_worldManager.closeTimeAside();

        // A null aside asset is skipped inside createAside.
        createAside(isDead?deathAside:endAside);

        // Deletes the save file, so a session that ended by death or age cannot be resumed.
        clearGameData();
        m_worldManager.onGameEnded();

        changeStage("GameStartupStage");
    }

    /// <summary>
    /// Same sequence as endGame, but always shows the death aside with a cause text.
    /// </summary>
    public void endGameDead(string cause)
    {
        m_endFlag = 0;
        _releasePlayerNotify();

        m_worldManager.closeTimeAside();

        // deathAside must be a GameAsideDeath, otherwise the as cast yields null before start is
        // called.
        GameAsideDeath gad = Instantiate(deathAside) as GameAsideDeath;
        gad.start();
        gad.setCause(cause);

        clearGameData();
        m_worldManager.onGameEnded();

        changeStage("GameStartupStage");
    }

    public void exit()
    {
        // The save file is written before returning to the startup stage and is kept, so
        // haveGameData reports true afterwards.
        xml_saveGameData();
        m_worldManager.onGameEnded();
        changeStage("GameStartupStage");
    }

    /// <summary>
    /// 创建剧幕提示，暂时没有区分，没有判断死亡剧幕
    /// </summary>
    /// <param name="asideCurtainDatas"></param>
    public void createAside(GameAside.AsideCurtainData[] asideCurtainDatas = null, GameAside.onAsideEndedDelegate del = null)
    {
        // When curtain data is given it replaces the prefab's list; otherwise the prefab's own
        // list plays.
        GameAside aside = PrefabFactory.instance.create<GameAside>(DataPathManager.resPrefabLoadPath + "GameElement/GameAside");
        if (asideCurtainDatas != null)
        {
            aside.asideCurtainDataList.Clear();
            aside.asideCurtainDataList.AddRange(asideCurtainDatas);
        }
        if (del != null)
        {
            aside.registerAsideEvent(del);
        }
        aside.start();
    }

    /// <summary>
    /// Clones a GameAside asset and starts it, and returns null for a null asset so callers can
    /// skip it.
    /// </summary>
    public GameAside createAside(GameAside aside)
    {
        if(aside == null)
        {
            return null;
        }

        GameAside newAside = Instantiate(aside);
        newAside.start();
        return newAside;
    }

    public bool playAudio(int idx)
    {
        // The fade-out time comes from the world's system settings.
        return m_audioPlayer.playAudio(idx, false, m_worldManager.system.audio_fadeOutTime);
    }

    public void stopAudio()
    {
        m_audioPlayer.stopAudio();
    }

    /// <summary>
    /// True only when the save file exists and has a length above zero.
    /// </summary>
    public bool haveGameData()
    {
        string filePath = DataPathManager.saveData + "data" + ".sav";
        if (!File.Exists(filePath))
        {
            return false;
        }

        FileStream file = new FileStream(filePath, FileMode.OpenOrCreate);
        bool haveData = file.Length > 0;
        file.Close();
        file.Dispose();
        return haveData;
    }

    /// <summary>
    /// A missing file is a no-op. Otherwise the file is truncated to length 0 and then deleted.
    /// </summary>
    public void clearGameData()
    {
        string filePath = DataPathManager.saveData + "data" + ".sav";
        if (!File.Exists(filePath))
        {
            return;
        }
        FileStream file = new FileStream(filePath, FileMode.OpenOrCreate);
        file.SetLength(0);
        file.Close();
        file.Dispose();
        File.Delete(filePath);
    }

    /// <summary>
    /// Gives each scene a fresh TempData filled by its buildTempData. It is keyed by scene.name,
    /// the same key that loadGameData looks up and the save writes out.
    /// </summary>
    public void createNewData()
    {
        m_endFlag = 0;
        m_isLoadSaveData = false;
        m_tempDatas.Clear();
        foreach(GameScene scene in this.m_worldManager.sceneManager.scenes.Values)
        {
            m_tempDatas[scene.name] = new TempData();
            scene.buildTempData(m_tempDatas[scene.name]);
        }
        Debug.Log("Create New GameData.");
    }

    void _onNewGameAsideEnded()
    {
        m_worldManager.system.audio_BgmVolume = m_defaultSoundVolume;
        m_worldManager.system.audio_SoundEffectVolume = m_defaultEffectVolume;
    }

    /// <summary>
    /// Parses the file first, then hands each scene its TempData.
    /// </summary>
    public bool loadGameData()
    {
        if (!xml_loadGameData())
        {
            Debug.Log("Load GameData Failed!");
            return false;
        }

        foreach (GameScene scene in this.m_worldManager.sceneManager.scenes.Values)
        {
            if (m_tempDatas.ContainsKey(scene.name))
            {
                scene.loadTempData(m_tempDatas[scene.name]);
            }
            else
            {
                // Returns false at the first scene with no entry, after earlier scenes have
                // already run loadTempData; isLoadSaveData stays false.
                Debug.Log("Bad Gamedata! :" + scene.name);
                return false;
            }
        }

        m_isLoadSaveData = true;
        Debug.Log("Load GameData.");

        m_worldManager.onGameDataLoaded();

        return true;
    }

    /// <summary>
    /// Overwrites the file with a GameData root element holding currentScene and time attributes.
    /// After it come the Player and Npc elements written by their own xml_save, then one Scene
    /// element per TempData key with an Object child per entry. It requires a current scene.
    /// </summary>
    public void xml_saveGameData()
    {
        string filePath = DataPathManager.saveData + "data" + ".sav";

        XmlTextWriter xWrite = new XmlTextWriter(filePath, null);
        xWrite.Formatting = Formatting.Indented;
        xWrite.WriteStartElement("GameData");
        xWrite.WriteAttributeString("currentScene", m_worldManager.sceneManager.currentScene.name);
        // 存储时间
        xWrite.WriteAttributeString("year", m_worldManager.gameTime.year.ToString());
        xWrite.WriteAttributeString("season", m_worldManager.gameTime.season.ToString());
        xWrite.WriteAttributeString("day", m_worldManager.gameTime.day.ToString());
        xWrite.WriteAttributeString("hour", m_worldManager.gameTime.hour.ToString());
        xWrite.WriteAttributeString("minute", m_worldManager.gameTime.minute.ToString());
        xWrite.WriteAttributeString("second", m_worldManager.gameTime.second.ToString());

        m_worldManager.player.xml_save(xWrite);
        foreach (var npc in m_worldManager.characterManager.npcList)
        {
            npc.xml_save(xWrite);
        }

        foreach (string key in m_tempDatas.Keys)
        {
            // key is SceneName
            var tempData = m_tempDatas[key];
            xWrite.WriteStartElement("Scene");
            xWrite.WriteAttributeString("name", key);

            // The TempData key is used as the object name for the scene lookup.
            GameScene gameScene = m_worldManager.sceneManager.findSceneByObjName(key);
            gameScene.xml_save(xWrite);

            foreach (var keyData in tempData.datas.Keys)
            {
                // keyData is ObjName
                xWrite.WriteStartElement("Object");
                // Writes name and type attributes and then the serialized body inside each Object
                // element.
                xml_saveObj(xWrite, tempData.datas[keyData], keyData);
                xWrite.WriteEndElement();
            }
            xWrite.WriteEndElement();
        }
        xWrite.WriteEndElement();
        xWrite.Close();
    }

    /// <summary>
    /// Reads the file element by element. Any element name not listed below makes it return false,
    /// so Player, Npc and Scene loaders and xml_loadObj must consume their own inner elements. Any
    /// exception is logged and gives false. State already applied before a failure, such as the
    /// time or player values, is kept.
    /// </summary>
    public bool xml_loadGameData()
    {
        string filePath = DataPathManager.saveData + "data" + ".sav";

        if (!File.Exists(filePath))
        {
            return false;
        }

        FileInfo file = new FileInfo(filePath);
        if (file.Length == 0)
        {
            return false;
        }

        // With XmlResolver set to null, no external DTDs or entities are fetched.
        XmlReader xReader = new XmlTextReader(filePath) { XmlResolver = null };
        string currentSceneName = string.Empty;
        string objName = string.Empty;
        object obj = null;
        try
        {
            while (xReader.Read())
            {
                if (xReader.NodeType == XmlNodeType.Element)
                {
                    switch (xReader.Name)
                    {
                        case "GameData":

                            string currentScene = xReader.GetAttribute("currentScene");
                            int year = Convert.ToInt32(xReader.GetAttribute("year"));
                            int season = Convert.ToInt32(xReader.GetAttribute("season"));
                            int day = Convert.ToInt32(xReader.GetAttribute("day"));
                            int hour = Convert.ToInt32(xReader.GetAttribute("hour"));
                            int minute = Convert.ToInt32(xReader.GetAttribute("minute"));
                            int second = Convert.ToInt32(xReader.GetAttribute("second"));

                            // Adds up seconds: a day is 86400, a season is ratio_dayToSeason days
                            // and a year is 4 seasons. Example with ratio 30, year 1, season 2,
                            // day 3, hour 4: 10,368,000 + 5,184,000 + 259,200 + 14,400 =
                            // 15,825,600. The sum is int arithmetic, so with ratio 30 a year past
                            // 207 exceeds int range.
                            m_worldManager.gameTime.reset(year * 86400 * 4 * m_worldManager.system.ratio_dayToSeason +
                                season * 86400 * m_worldManager.system.ratio_dayToSeason +
                                day * 86400 + hour * 3600 + minute * 60 + second);

                            // An unknown scene name only logs, and the previous defaultScene is
                            // kept.
                            if (m_worldManager.sceneManager.scenes.ContainsKey(currentScene))
                            {
                                m_worldManager.sceneManager.defaultScene = currentScene;
                            }
                            else
                            {
                                Debug.Log("Current Scene is wrong!");
                            }

                            break;

                        case "Player":
                            Player player = m_worldManager.player;
                            player.xml_load(xReader);
                            break;
                        case "Npc":
                            // An id not present in npcDict throws KeyNotFoundException, which the
                            // catch below turns into false.
                            int idx = Convert.ToInt32(xReader.GetAttribute("id"));
                            Npc npc = m_worldManager.characterManager.npcDict[idx];
                            npc.xml_load(xReader);
                            break;

                        case "Scene":
                            // Sets the scene that following Object elements belong to, and
                            // replaces any TempData made by createNewData. An Object that comes
                            // before any Scene uses the empty name, which is not a key, and
                            // throws.
                            currentSceneName = xReader.GetAttribute("name");
                            m_worldManager.sceneManager.findSceneByObjName(currentSceneName).xml_load(xReader);
                            m_tempDatas[currentSceneName] = new TempData();
                            break;
                        case "Object":
                            xml_loadObj(xReader, out obj, out objName);
                            m_tempDatas[currentSceneName].datas[objName] = obj;
                            break;

                        default:
                            xReader.Close();
                            return false;
                    }
                }
            }
        }
        catch (Exception e1)
        {
            xReader.Close();
            Debug.LogException(e1);
            return false;
        }
        xReader.Close();

        return true;
    }

    /// <summary>
    /// Records the runtime type's FullName so the loader can resolve it with Type.GetType, then
    /// serializes with a new XmlSerializer for that type.
    /// </summary>
    void xml_saveObj(XmlTextWriter xWrite, object obj, string objName)
    {
        xWrite.WriteAttributeString("name", objName);
        xWrite.WriteAttributeString("type", obj.GetType().FullName);
        var xSer = new System.Xml.Serialization.XmlSerializer(obj.GetType());
        if (xSer != null)
        {
            xSer.Serialize(xWrite, obj);
        }
    }

    /// <summary>
    /// Moves the reader forward to the next element, the serialized body, and deserializes it from
    /// there. If the type name does not resolve, obj stays null and the body is not consumed, so
    /// the main loop reaches the body's element name next.
    /// </summary>
    void xml_loadObj(XmlReader xReader, out object obj, out string objName)
    {
        obj = null;
        objName = xReader.GetAttribute("name");
        string typeName = xReader.GetAttribute("type");
        var type = Type.GetType(typeName);
        if (type != null)
        {
            System.Xml.Serialization.XmlSerializer xSer = new System.Xml.Serialization.XmlSerializer(type);
            if (xSer != null)
            {
                do
                {
                    xReader.Read();
                } while (xReader.NodeType != XmlNodeType.Element);
                try
                {
                    obj = xSer.Deserialize(xReader);
                }
                catch (Exception e)
                {
                    Debug.Log("Obj Data is Failed! :" + type.Name + "/" + e);
                    // Rethrown so xml_loadGameData's catch logs it and returns false.
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Writes one Type element with condNum and funcNum counts, then a COND element per condition
    /// and a FUNC element per function. Input types are comma-joined, so two types A and B give
    /// "A,B". The trailing comma is trimmed only when there is at least one type, and no types give
    /// an empty string.
    /// </summary>
    void xml_saveLogicObjData(XmlTextWriter xWriter, string typeName,
        GameLogic.MethodData[] conds, GameLogic.MethodData[] funcs)
    {
        xWriter.WriteStartElement("Type");
        xWriter.WriteAttributeString("name", typeName);
        xWriter.WriteAttributeString("condNum", conds.Length.ToString());
        xWriter.WriteAttributeString("funcNum", funcs.Length.ToString());
        foreach (var cond in conds)
        {
            xWriter.WriteStartElement("COND");
            xWriter.WriteAttributeString("name", cond.name);
            string fomat = string.Empty;
            foreach (var inputType in cond.argsInputTypes)
            {
                fomat += inputType.ToString() + ",";
            }
            if (cond.argsInputTypes.Count > 0)
            {
                fomat = fomat.Substring(0, fomat.Length - 1);
            }
            xWriter.WriteAttributeString("fomat", fomat);
            xWriter.WriteAttributeString("desc", cond.desc);
            xWriter.WriteAttributeString("showDesc", cond.showDesc.ToString());
            xWriter.WriteEndElement();
        }
        foreach (var func in funcs)
        {
            xWriter.WriteStartElement("FUNC");
            xWriter.WriteAttributeString("name", func.name);
            string fomat = string.Empty;
            foreach (var inputType in func.argsInputTypes)
            {
                fomat += inputType.ToString() + ",";
            }
            if (func.argsInputTypes.Count > 0)
            {
                fomat = fomat.Substring(0, fomat.Length - 1);
            }
            xWriter.WriteAttributeString("fomat", fomat);
            xWriter.WriteAttributeString("desc", func.desc);
            xWriter.WriteAttributeString("showDesc", func.showDesc.ToString());
            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();
    }

    /// <summary>
    /// Overwrites filename with a LOGIC_OBJS root holding one Type element per logic class, taken
    /// from that class's static dictionaries. AttributeGradeValue uses its Ex dictionaries.
    /// </summary>
    void xml_saveLogicObjData(string filename)
    {
        XmlTextWriter xWriter = new XmlTextWriter(filename, null);
        xWriter.Formatting = Formatting.Indented;

        xWriter.WriteStartElement("LOGIC_OBJS");

        xml_saveLogicObjData(xWriter, typeof(Player).Name, Player._condDict.Values.ToArray(), Player._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(GameWorldManager).Name, GameWorldManager._condDict.Values.ToArray(), GameWorldManager._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(GameScene).Name, GameScene._condDict.Values.ToArray(), GameScene._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(GoodsPack).Name, GoodsPack._condDict.Values.ToArray(), GoodsPack._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(GameEventManager).Name, GameEventManager._condDict.Values.ToArray(), GameEventManager._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(BuffController).Name, BuffController._condDict.Values.ToArray(), BuffController._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(AttributeValue).Name, AttributeValue._condDict.Values.ToArray(), AttributeValue._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(AttributeGradeValue).Name, AttributeGradeValue._condDictEx.Values.ToArray(), AttributeGradeValue._funcDictEx.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(AttributeString).Name, AttributeString._condDict.Values.ToArray(), AttributeString._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(AttributeBool).Name, AttributeBool._condDict.Values.ToArray(), AttributeBool._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(AttributeLevel).Name, AttributeLevel._condDict.Values.ToArray(), AttributeLevel._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(AttributeValueArray).Name, AttributeValueArray._condDict.Values.ToArray(), AttributeValueArray._funcDict.Values.ToArray());
        xml_saveLogicObjData(xWriter, typeof(AttributeZeal).Name, AttributeZeal._condDict.Values.ToArray(), AttributeZeal._funcDict.Values.ToArray());

        xWriter.WriteEndElement();
        xWriter.Close();
    }

    /// <summary>
    /// Like the COND and FUNC writer, but the wrapper element is named by title, carries a num
    /// count and holds Item children without showDesc.
    /// </summary>
    void xml_writeMethodData(XmlTextWriter xWriter, string title, GameLogic.MethodData[] mds)
    {
        xWriter.WriteStartElement(title);
        int num = mds.Length;
        xWriter.WriteAttributeString("num", num.ToString());
        foreach (var md in mds)
        {
            xWriter.WriteStartElement("Item");
            xWriter.WriteAttributeString("name", md.name);
            string fomat = string.Empty;
            foreach (var inputType in md.argsInputTypes)
            {
                fomat += inputType.ToString() + ",";
            }
            if(md.argsInputTypes.Count > 0)
            {
                fomat = fomat.Substring(0, fomat.Length - 1);
            }
            xWriter.WriteAttributeString("fomat", fomat);
            xWriter.WriteAttributeString("desc", md.desc);
            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();
    }
}
