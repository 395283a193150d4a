/*
 * Holds every GameScene instance under this object, keyed by GameObject name, and tracks which one
 * is current. Scenes come from three sources: editor children, prefab templates, or saved binary
 * data. Each loaded scene is parented here and deactivated. init builds all scenes and subscribes
 * to game-minute ticks. Lifecycle, time and minute calls are forwarded to every scene. changeScene
 * switches the single active scene, clearing the old map and building the new one between the
 * before and after events. The class also implements ILogicObject by exposing an index tree of
 * scenes with display names.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using GameLogic;

public class GameSceneManager : MonoBehaviour, ILogicObject {

    public enum SceneType
    {
        CurrentScene = 0,
        Home,
        School,
        Company,
    };

    GameScene m_currentScene;

    public string defaultScene = "Scene1_default";  //关卡的文件名不会改变
    /// <summary>
    /// Keyed by GameObject name. Lookups by sceneName or sceneID scan the values and return the
    /// first match in dictionary enumeration order.
    /// </summary>
    private Dictionary<string, GameScene> m_scenes = new Dictionary<string, GameScene>();
    private string m_basePath = "Prefabs/Scenes/";

    /// <summary>
    /// Subscribers are called by changeScene(GameScene). The before event fires only when a scene
    /// was already current; the after event fires on every switch.
    /// </summary>
    public delegate void beforeSceneChangeDelegate();
    private event beforeSceneChangeDelegate _beforeSceneChangeEvent;

    public delegate void onSceneChangedDelegate();
    private event onSceneChangedDelegate _onSceneChangedEvent;

    /// <summary>
    /// Both delegates are added together; releaseSceneEvent removes the same pair.
    /// </summary>
    public void registerSceneEvent(beforeSceneChangeDelegate bef, onSceneChangedDelegate  chg)
    {
        _beforeSceneChangeEvent += bef;
        _onSceneChangedEvent += chg;
    }
    public void releaseSceneEvent(beforeSceneChangeDelegate bef, onSceneChangedDelegate  chg)
    {
        _beforeSceneChangeEvent -= bef;
        _onSceneChangedEvent -= chg;
    }

    public GameScene currentScene
    {
        get{
            return m_currentScene;
        }
    }

    public GameScene findScene(string sceneName)
    {
        foreach (GameScene scene in m_scenes.Values)
        {
            if (scene.sceneName == sceneName)
            {
                return scene;
            }
        }
        return null;
    }

    public GameScene findScene(int sceneId)
    {
        // -1 and -2 are resolved to the player's home and school scene IDs before searching. Any
        // other value is matched directly, and null is returned if none matches.
        if(sceneId == -1)
        {
            sceneId = GameWorld.Player.subInfo.homeId;
        }else if (sceneId == -2)
        {
            sceneId = GameWorld.Player.subInfo.schoolId;
        }
        foreach (GameScene scene in m_scenes.Values)
        {
            if(scene.sceneID == sceneId)
            {
                return scene;
            }
        }
        return null;
    }

    public GameScene findSceneByObjName(string name)
    {
        GameScene gs = null;
        m_scenes.TryGetValue(name, out gs);
        return gs;
    }

    public GameScene findScene(SceneType type, Character character)
    {
        // Types outside the switch keep -9999, so the lookup finds a scene only if one really has
        // that ID.
        int sceneId = -9999;
        switch (type)
        {
            case SceneType.CurrentScene:
                return m_currentScene;
            case SceneType.Home:
                sceneId = character.homeId;
                break;
            case SceneType.School:
                sceneId = character.schoolId;
                break;
            case SceneType.Company:
                sceneId = character.companyId;
                break;
        }

        return findScene(sceneId);
    }

    public Dictionary<string, GameScene> scenes
    {
        get
        {
            return m_scenes;
        }
    }

	void Awake () {
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void init(bool newGame = false)
    {
        // Each scene is built (as new when newGame is true) before its actions are built. The
        // minute handler is subscribed once here and removed in release.
        GameWorldManager gwm = GameWorldManager.instance;
        gwm.gameTime.registerMinuteChangedEvent(new GameWorldManager.GameTime.onMinuteChanged(_onMinuteChanged));

        foreach (GameScene scene in m_scenes.Values)
        {
            scene.buildScene(newGame);
            scene.buildActions();
        }
    }

    public void release()
    {
        GameWorldManager gwm = GameWorldManager.instance;
        // A fresh delegate still unsubscribes, because C# delegates compare equal when they share
        // target and method.
        gwm.gameTime.releaseMinuteChangedEvent(new GameWorldManager.GameTime.onMinuteChanged(_onMinuteChanged));
        m_currentScene = null;
        foreach (GameScene scene in m_scenes.Values)
        {
            // The scenes are released and hidden but kept in m_scenes; only clearAllScenes
            // destroys them.
            scene.releaseScene();
            scene.gameObject.SetActive(false);
        }
    }

    public void onGameStart(bool isNewGame)
    {
        foreach (GameScene scene in m_scenes.Values)
        {
            scene.onGameStart(isNewGame);
        }
    }

    public void onGameEnded()
    {
        foreach (GameScene scene in m_scenes.Values)
        {
            scene.onGameEnded();
        }
    }

    public void onGameTimeUpdate(float gameDeltaTime)
    {
        foreach (GameScene scene in scenes.Values)
        {
            scene.onGameTimeUpdate(gameDeltaTime);
        }
    }

    public void clearAllScenes()
    {
        foreach (GameScene scene in m_scenes.Values)
        {
            // Each scene's data is cleared before its GameObject is destroyed, and the dictionary
            // is emptied after the loop finishes.
            scene.clearAllData();
            Object.Destroy(scene.gameObject);
        }
        m_scenes.Clear();
    }

    public void changeScene(int sceneId)
    {
        foreach (GameScene scene in m_scenes.Values)
        {
            // This matches the first scene with the ID; if none matches, it logs a warning and
            // leaves the current scene unchanged.
            if(scene.sceneID == sceneId)
            {
                changeScene(scene);
                return;
            }
        }

        Debug.LogWarning("Not found Scene ID:" + sceneId);
    }

    public void changeScene(string objName)
    {
        // An unknown object name is ignored without any message.
        if(m_scenes.ContainsKey(objName) == false)
        {
            return;
        }
        changeScene(m_scenes[objName]);
    }

    public void changeScene(GameScene gs)
    {
        if (gs == null)
        {
            return;
        }

        // The old scene is handled first: the before event runs, then its map is cleared and it is
        // hidden. Passing the current scene again clears and rebuilds its map.
        if (m_currentScene != null)
        {
            if (_beforeSceneChangeEvent != null)
            {
                _beforeSceneChangeEvent();
            }
            m_currentScene.clearMap();
            m_currentScene.gameObject.SetActive(false);
        }

        m_currentScene = gs;
        m_currentScene.gameObject.SetActive(true);
        // The map is built after activation, and the changed event runs last, so handlers see the
        // new scene ready.
        m_currentScene.buildMap();

        if (_onSceneChangedEvent != null)
        {
            _onSceneChangedEvent();
        }
    }

    private void _onMinuteChanged(int addMinute)
    {
        foreach (GameScene scene in m_scenes.Values)
        {
            scene.onMinuteChanged(addMinute);
        }
    }

    //------------------------------
    //-加载unity编辑器中编辑好的数据
    //------------------------------
    public void loadUnityEditorData()
    {
        // Only children that have a GameScene are registered. Each one is loaded from local data,
        // built as a new scene and hidden.
        for(int i = 0; i < transform.childCount; ++i)
        {
            GameScene s = transform.GetChild(i).GetComponent<GameScene>();
            if(s != null)
            {
                m_scenes[s.name] = s;
                s.transform.parent = transform;
                s.loadLocalData();
                s.buildScene(true);
                s.gameObject.SetActive(false);
            }
        }
    }

    //------------------------------
    //-加载模板数据
    //------------------------------
    public void loadTemplateData()
    {
        // Template prefabs are found by listing the disk folder but loaded through Resources under
        // m_basePath, so the file name must also exist as a Resources path.
        DirectoryInfo folder = new DirectoryInfo(DataPathManager.prefabScenesData);

        //遍历城市场景文件夹中的关卡模板目录
        foreach (FileInfo file in folder.GetFiles())
        {
            if (file.Extension == ".prefab")
            {
                string sceneName = file.Name.Substring(0, file.Name.LastIndexOf('.'));
                // The two base prefabs are skipped; BaseGameScene serves as the clone source in
                // loadData.
                if (sceneName == "BaseGameScene" || sceneName == "NewGameScene")
                {
                    continue;
                }

                GameObject prefab = Object.Instantiate(Resources.Load(m_basePath + sceneName)) as GameObject;
            
                GameScene gs = prefab.GetComponent<GameScene>();
            
                gs.name = sceneName;
                m_scenes[sceneName] = gs;
                gs.transform.parent = transform;
                gs.loadLocalData();
            }
        }

        // Every registered scene is hidden, including any added before this call.
        foreach (GameScene gs in m_scenes.Values)
        {
            gs.gameObject.SetActive(false);
        }
    }

    //------------------------------
    //-保存数据
    //------------------------------
    public void saveData()
    {
        foreach (GameScene scene in m_scenes.Values)
        {
            // Each scene writes its own config into the scene data folder.
            scene.saveConfigData(DataPathManager.sceneData);
        }
        Debug.Log("Save SceneData Ok.");
    }

    //保存文件名列表
    public void saveDataFileNameDict()
    {
        // Every .scene file in the scene data folder is listed, and the list is written to
        // SceneName.dict, which loadData reads back.
        List<string> names = new List<string>();

        DirectoryInfo folder2 = new DirectoryInfo(DataPathManager.sceneData);
        //遍历城市场景文件夹中的关卡模板目录
        foreach (FileInfo file in folder2.GetFiles())
        {
            if (file.Extension == ".scene")
            {
                names.Add(file.Name);
            }
        }
        //写入文件名称
        Debug.Log("Write [" + BinaryFileDict.Write(DataPathManager.sceneData + "SceneName.dict", names) + "] SceneNames.");
    }


    //------------------------------
    //-加载数据
    //------------------------------
    public bool loadData()
    {
        //get all scene filename.
        GameScene tempScene = (Resources.Load(m_basePath + "BaseGameScene") as GameObject).GetComponent<GameScene>();

        // Each dictionary entry gives a scene name and its bytes. Every scene is a fresh clone of
        // the BaseGameScene prefab filled by loadConfigData, then registered under its resulting
        // GameObject name.
        Dictionary<string, byte[]> dict = BinaryFileDict.Read(DataPathManager.sceneData + "SceneName.dict");
        foreach(KeyValuePair<string, byte[]> kvp in dict)
        {
            GameScene gs = Object.Instantiate<GameScene>(tempScene);

            gs.loadConfigData(kvp.Key, kvp.Value);

            gs.transform.parent = transform;
            m_scenes[gs.name] = gs;
            gs.gameObject.SetActive(false);
        }

        // Existing entries are not cleared, so this returns true whenever m_scenes holds any
        // scene, even if the file added none.
        if (m_scenes.Count > 0)
        {
            if (!m_scenes.ContainsKey(defaultScene))
            {
                // If defaultScene is missing, it falls back to the first key in dictionary
                // enumeration order.
                foreach (string key in m_scenes.Keys)
                {
                    defaultScene = key;
                    break;
                }
            }
            Debug.Log("Load SceneData.");
            foreach(GameScene scene in m_scenes.Values)
            {
                scene.init();
            }
            return true;
        }
        return false;
    }

    //------------------------------
    // gamelogic
    //------------------------------
    public string titleName
    {
        // Label of the root node built by createIndexNode.
        get
        {
            return "场景";
        }
    }

    /// <summary>
    /// Both dictionaries are null, so no conditions or functions are provided.
    /// </summary>
    public Dictionary<string, GameLogic.ConditionData> conditionDict
    {
        get { return null; }
    }

    public Dictionary<string, GameLogic.FunctionData> functionDict
    {
        get { return null; }
    }

    /// <summary>
    /// IDs 1001–1003 and 1101–1103 return fixed names; any other ID goes through findScene, which
    /// includes the -1 and -2 player lookups. An empty string is returned when no scene matches.
    /// </summary>
    public string getSceneName(int sceneId)
    {
        // 做数据映射。
        switch (sceneId)
        {
            case 1001:
                return "贫困家庭";
            case 1002:
                return "普通家庭";
            case 1003:
                return "富有家庭";
            case 1101:
                return "希望小学";
            case 1102:
                return "贵族小学";
            case 1103:
                return "幼儿园";
        }

        GameScene scene = findScene(sceneId);
        return scene != null ? scene.sceneName : string.Empty;
    }

    public string getSceneName(GameScene gs)
    {
        // Uses the same fixed table by gs.sceneID; otherwise it returns the scene's own sceneName.
        // gs must not be null.
        switch (gs.sceneID)
        {
            case 1001:
                return "贫困家庭";
            case 1002:
                return "普通家庭";
            case 1003:
                return "富有家庭";
            case 1101:
                return "希望小学";
            case 1102:
                return "贵族小学";
            case 1103:
                return "幼儿园";
        }

        return gs.sceneName;
    }

    public IndexNode<ILogicObject> createIndexNode()
    {
        // The root node holds one child per scene except scene ID 1, and each child is renamed
        // with getSceneName.
        IndexNode<ILogicObject> node = new IndexNode<ILogicObject>(titleName, this);
        foreach(GameScene gs in m_scenes.Values)
        {
            if(gs.sceneID == 1)
            {
                continue;
            }

            IndexNode<ILogicObject> child = gs.createIndexNode();

            child.name = getSceneName(gs);

            child.setParent(node);
        }

        return node;
    }
}
