/*
 * Manages a scene's lights as groups keyed by groupId. After init creates the main light,
 * onGameStart gathers every child LightController, switches each one off and files it by group. It
 * then hands each group's list to its configured LightSwitch and registers that switch with the
 * game clock, which toggles the group at the set minute. Each frame the manager passes time
 * updates to every light. powerOnLightData saves and restores which groups are on as a comma list.
 * onGameEnded empties the tables.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LightManager : MonoBehaviour {

    /// <summary>
    /// 灯管理器的开关
    /// </summary>
    /// <remarks>
    /// 根据时间来控制亮灯。应该当定制好游戏中休息的时间后，就需要指定灯开启的时间
    /// 例如开始游戏认为是早晨，那么换我们定义一下23，就可以给出这种范例关系。来描述
    /// 常规上，天黑在七点。那么当时间点在七点时，就应该把所有的有身体身份的灯全部打开，反
    /// 之亦然。让天差地别的体验
    /// </remarks>
    [Serializable]
    public class LightSwitch : GameWorldManager.GameTime.IGameTimeListener {

        #region 游戏时间监听者

        /// <summary>
        /// 灯光组ID
        /// </summary>
        public int groupId;

        /// <summary>
        /// 开灯的小时
        /// </summary>
        public int hour;

        /// <summary>
        /// 开灯的分钟
        /// </summary>
        public int minute;

        /// <summary>
        /// 是否在这个时间开灯
        /// </summary>
        public bool turnOn;

        /// <summary>
        /// 开关所在的场景ID
        /// </summary>
        [HideInInspector]
        public int sceneId;

        /// <summary>
        /// Set by init to the manager's own list for this group, so both share the same list
        /// object.
        /// </summary>
        [HideInInspector]
        public List<LightController> lightList;
        /// <summary>
        /// Switch time as minutes since midnight, e.g. 19:30 gives 1170.
        /// </summary>
        private int m_minuteKey;

        public void init(List<LightController> lights ) {
            lightList = lights;
            // Computed once here; later changes to hour or minute don't move the key unless init
            // runs again.
            m_minuteKey = hour * 60 + minute;
        }

        public int minuteKey {
            get {
                return m_minuteKey;
            }
        }

        public bool newGameActivate {
            get {
                return false;
            }
        }

        public void onTime(int addMinute) {
            // A switch with no lights does nothing.
            if ((null == lightList) || (0 == lightList.Count))
                return;

            // 修改所有灯光组件的开关
            GameWorldManager gw = GameWorldManager.instance;
            // The first light stands for the whole group. The sound plays only when this switch's
            // scene is current and the group's state actually changes.
            if ((gw.sceneManager.currentScene.sceneID == sceneId) && (lightList[0].gameLight.enabled != turnOn))
                gw.playLightAudio();

            // 关闭或开启灯光
            foreach (LightController lc in lightList)
                lc.gameLight.enabled = turnOn;
        }

        #endregion
    }

    private LightController m_mainLight;                                            // 主灯
    public float mainLightValue = 0.7f;                                             // 主灯的强度值

    /// <summary>
    /// 灯光ID对应的多个灯光列表
    /// </summary>
    /// <remarks>
    /// 这个信息应该被持久化。因为灯光的开关是受时间控制的，如果我们要记录游戏的地图信息。
    /// 那么一定要把这个信息记录下来，以便于再次恢复在不同场景切换下的灯光状态
    /// </remarks>
    private Dictionary<int, List<LightController>> m_lightDict = new Dictionary<int, List<LightController>>();
    private List<LightController> m_lightList = new List<LightController>();

    /// <summary>
    /// 灯光组开关列表
    /// </summary>
    /// <remarks>
    /// 该管理器必须维护一个这样的列表，
    /// </remarks>
    public List<LightSwitch> lightSwitches = new List<LightSwitch>();

    private GameScene m_scene;

    public float currentMainLightValue {
        get {
            // Reports 0 while the main light is off.
            return m_mainLight.gameLight.enabled ? m_mainLight.gameLight.intensity : 0f;
        }
    }

    // 这里将生成一个带有开关着的灯光列表
    public string powerOnLightData {
        get {
            string res = string.Empty;
            foreach (int id in m_lightDict.Keys) {
                // Each group is judged by its first light. The output has a trailing comma, e.g.
                // "2,5,".
                if (m_lightDict[id][0].gameLight.enabled) {
                    res = res + id + ",";
                }
            }
            return res;
        }
        set {
            if ((null == value) || (value == string.Empty))
                return;

            // RemoveEmptyEntries drops the empty piece left by the trailing comma. Listed groups
            // are only turned on, never off, so this relies on onGameStart having already switched
            // every light off.
            var arr = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string sId in arr) {
                int id = Convert.ToInt32(sId);
                // Group IDs with no lights in this scene are skipped.
                if (m_lightDict.ContainsKey(id)) {
                    foreach (LightController lc in m_lightDict[id])
                        lc.gameLight.enabled = true;
                }
            }
        }
    }

    // 当世界管理器创建GameScene对象后调用
    public bool init() {
        // 创建主灯
        m_scene = GetComponent<GameScene>();
        m_mainLight = PrefabFactory.instance.create<LightController>(DataPathManager.resPrefabLoadPath + "GameElement/MainLight");
        // Parented under this object, so onGameStart's child search picks the main light up like
        // any other light.
        m_mainLight.transform.SetParent(transform);
        // Replaces the intensity captured in Awake with mainLightValue.
        m_mainLight.lightValue = mainLightValue;

        return true;
    }

    // 当游戏正式开始后
    public void onGameStart() {
        GameWorldManager.GameTime gt = GameWorldManager.instance.gameTime;

        // 查询所有的灯
        LightController[] lights = GetComponentsInChildren<LightController>(true);
        // Inactive children are included. Each light is switched off, filed under its groupId, and
        // also kept in a flat list for per-frame updates.
        foreach (LightController lc in lights) {
            if (!m_lightDict.ContainsKey(lc.groupId)) {
                m_lightDict[lc.groupId] = new List<LightController>();
            }
            lc.gameLight.enabled = false;
            m_lightDict[lc.groupId].Add(lc);

            m_lightList.Add(lc);
        }

        // 初始化灯光开关管理列表
        foreach (LightSwitch ls in lightSwitches) {
            // Switches whose group has no lights are never initialised or registered.
            if (!m_lightDict.ContainsKey(ls.groupId))
                continue;

            ls.init(m_lightDict[ls.groupId]);
            ls.sceneId = m_scene.sceneID;
            // From here the game clock calls onTime on this switch.
            gt.addListener(ls);
        }
    }

    // 当游戏结束后
    public void onGameEnded() {
        // Both tables are emptied so that a later onGameStart rebuilds them without duplicates.
        m_lightDict.Clear();
        m_lightList.Clear();
    }

    // 逐帧调用（统一控制场景的时间修改）
    public void onGameTimeUpdate(float gameDeltaTime) {
        // Every frame, each light recomputes its intensity against the world light value.
        foreach (LightController lc in m_lightList)
            lc.onGameTimeUpdate(gameDeltaTime);
    }

    // 逐分钟调用
    public void onMinuteChanged(int addMinute) {
        // do nothing ...
    }
}
