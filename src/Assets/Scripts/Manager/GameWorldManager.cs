/*
 * Runs the game world as a singleton: the config, the game clock, and the scene, character and
 * event managers, plus time conditions and a time-skip function for the logic-rule system. Awake
 * sets the instance, and init must then load scene data, find the player and attach nodes to the
 * logic tree. Each update scales real time by the config rates and, unless paused, an aside is
 * counted or an event runs, updates characters and then onGameTimeUpdate. That advances GameTime,
 * then scenes, characters, events, world light and music. A season change builds a time-change
 * aside.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameLogic;

public class GameWorldManager : MonoBehaviour, ILogicObject
{
    #region 系统时间
    /// <summary>
    /// Stores time as one count of game seconds and derives every unit from it: a day is 86400
    /// seconds, a season is _ratio_dayToSeason days and a year is four seasons. The unit setters
    /// turn a difference into seconds and call update, so change events and listeners fire.
    /// </summary>
    [System.Serializable]
    public class GameTime
    {
        /// <summary>
        /// minuteKey is a minute of the day (0 to 1439) and picks the slot in _listeners; onTime
        /// receives the minute count of the whole step that crossed that slot.
        /// </summary>
        public interface IGameTimeListener
        {
            int minuteKey { get; }
            bool newGameActivate { get; }

            void onTime(int addMinute);
        }

        /// <summary>
        /// Each handler gets how many units a single update crossed, which can be more than one, or
        /// negative when time is set backwards.
        /// </summary>
        public delegate void onMinuteChanged(int addMinute);
        public delegate void onHourChanged(int addHour);
        public delegate void onDayChanged(int addDay);
        public delegate void onSeasonChanged(int addSeason);
        public delegate void onYearChanged(int addYear);

        private event onMinuteChanged _onMinuteChangedEvent;
        private event onHourChanged _onHourChangedEvent;
        private event onDayChanged _onDayChangedEvent;
        private event onSeasonChanged _onSeasonChangedEvent;
        private event onYearChanged _onYearChangedEvent;

        /// <summary>
        /// Uses delegate +=, so registering one handler twice makes it run twice; each release call
        /// removes one copy.
        /// </summary>
        public void registerMinuteChangedEvent(onMinuteChanged minute)
        { _onMinuteChangedEvent += minute; }

        public void registerHourChangedEvent(onHourChanged hour)
        { _onHourChangedEvent += hour; }

        public void registerDayChangedEvent(onDayChanged day)
        { _onDayChangedEvent += day; }

        public void registerSeasonChangedEvent(onSeasonChanged season)
        { _onSeasonChangedEvent += season; }

        public void registerYearChangedEvent(onYearChanged year)
        { _onYearChangedEvent += year; }


        public void releaseMinuteChangedEvent(onMinuteChanged minute)
        { _onMinuteChangedEvent -= minute; }

        public void releaseHourChangedEvent(onHourChanged hour)
        { _onHourChangedEvent -= hour; }

        public void releaseDayChangedEvent(onDayChanged day)
        { _onDayChangedEvent -= day; }

        public void releaseSeasonChangedEvent(onSeasonChanged season)
        { _onSeasonChangedEvent -= season; }

        public void releaseYearChangedEvent(onYearChanged year)
        { _onYearChangedEvent -= year; }

        // 游戏时间系统内部时间
        private double _secTimer;
        /// <summary>
        /// Running totals of the years and seasons added by update.
        /// </summary>
        private int _yearBuffer = 0;
        private int _seasonBuffer = 0;
        /// <summary>
        /// Days per season, refreshed from SystemConfig each frame by GameWorldManager.update; the
        /// day getter takes a modulo by it, so it must stay above zero.
        /// </summary>
        private int _ratio_dayToSeason = 1;

        // 游戏时间事件（1分钟）
        private List<IGameTimeListener>[] _listeners = new List<IGameTimeListener>[1440];

        public GameTime() { }

        /// <summary>
        /// minuteKey outside 0 to 1439 throws on the array index; duplicates are not checked, so a
        /// listener added twice is called twice.
        /// </summary>
        public void addListener(IGameTimeListener lis) 
        {
            if (_listeners[lis.minuteKey] == null)
            {
                _listeners[lis.minuteKey] = new List<IGameTimeListener>();
            }
            _listeners[lis.minuteKey].Add(lis);
        }

        #region 时间属性
        /// <summary>
        /// 年
        /// </summary>
        public int year
        {
            // With ratio 1, a year is 86400 * 1 * 4 = 345600 seconds, so 700000 seconds gives year
            // 2.
            get { return (int)(_secTimer / (86400 * _ratio_dayToSeason * 4)); }
            set 
            {
                // The setter moves the clock by whole years relative to the current year and keeps
                // the position inside the year.
                int r = value - year;
                if (r == 0) return;
                update(r * 86400 * _ratio_dayToSeason * 4);
            }
        }

        /// <summary>
        /// 季节
        /// </summary>
        public int season
        {
            // Season index within the year; with ratio 1, 200000 seconds is 2 whole days, which
            // gives season 2.
            get { return (int)(_secTimer / (86400 * _ratio_dayToSeason)) % 4; }
            set
            {
                int r = value - season;
                if (r == 0) return;
                update(r * 86400 * _ratio_dayToSeason);
            }
        }

        /// <summary>
        /// 天
        /// </summary>
        public int day
        {
            // Day within the season, from 0 to ratio - 1; with ratio 1 it is always 0.
            get { return (int)(_secTimer / 86400) % _ratio_dayToSeason; }
            set
            {
                int r = value - day;
                if (r == 0) return;
                update(r * 86400);
            }
        }

        /// <summary>
        /// 小时
        /// </summary>
        public int hour
        {
            get { return (int)(_secTimer / 3600) % 24; }
            set
            {
                int r = value - hour;
                if (r == 0) return;
                update(r * 3600);
            }
        }

        /// <summary>
        /// 分钟
        /// </summary>
        public int minute
        {
            get { return (int)(_secTimer / 60) % 60; }
            set
            {
                int r = value - minute;
                if (r == 0) return;
                update(r * 60);
            }
        }

        /// <summary>
        /// 秒
        /// </summary>
        public int second
        {
            get { return (int)(_secTimer) % 60; }
            set
            {
                int r = value - second;
                if (r == 0) return;
                update(r);
            }
        }
        #endregion

        /// <summary>
        /// Adds deltaTime seconds, then compares old and new units from year down to minute. The
        /// first unit that changed carries its count into each smaller one, so the counts cover the
        /// whole step and are not just the difference in digits. Events then fire in this order:
        /// year, onSeasonYearChanged, season, day, hour, minute listeners, minute event.
        /// </summary>
        public void update(float deltaTime)
        {
            int _oldYear = year;
            int _oldSeason = season;
            int _oldDay = day;
            int _oldHour = hour;
            int _oldMinute = minute;
            // _chgFlag holds the count from the previous larger unit; it only carries downward
            // while it is positive.
            int _chgFlag = 0;

            _secTimer += deltaTime;

            bool _newYear = false;
            bool _newSeason = false;
            int _addYear = 0;
            int _addSeason = 0;
            int _addDay = 0;
            int _addHour = 0;
            int _addMinute = 0;


            int _newYearValue = year;
            int _newSeasonValue = season;
            int _newDayValue = day;
            int _newHourValue = hour;
            int _newMinuteValue = minute;

            if (_oldYear != _newYearValue)
            {
                _newYear = true;
                _chgFlag = _addYear = _newYearValue - _oldYear;
                _yearBuffer += _addYear;
            }

            // Worked example with ratio 1: at 23:59 on day 0 (86340 s), adding 120 s gives 86460
            // s. The season goes from 0 to 1, so addSeason is 1. Day becomes 1 * 1 + 0 - 0 = 1,
            // hour becomes 1 * 24 + 0 - 23 = 1, and minute becomes 1 * 60 + 1 - 59 = 2.
            if (_chgFlag > 0 || _oldSeason != _newSeasonValue)
            {
                _newSeason = true;
                int seasonCount = _chgFlag > 0 ? _chgFlag * 4 + _newSeasonValue - _oldSeason : _newSeasonValue - _oldSeason;
                _chgFlag = seasonCount;
                _addSeason = seasonCount;
                _seasonBuffer += _addSeason;
            }

            if (_chgFlag > 0 || _oldDay != _newDayValue)
            {
                int dayCount = _chgFlag > 0 ? _chgFlag * _ratio_dayToSeason + _newDayValue - _oldDay : _newDayValue - _oldDay;
                _chgFlag = dayCount;
                _addDay = dayCount;
            }

            if (_chgFlag > 0 || _oldHour != _newHourValue)
            {
                int hourCount = _chgFlag > 0 ? _chgFlag * 24 + _newHourValue - _oldHour : _newHourValue - _oldHour;
                _chgFlag = hourCount;
                _addHour = hourCount;
            }

            if (_chgFlag > 0 || _oldMinute != _newMinuteValue)
            {
                int minuteCount = _chgFlag > 0 ? _chgFlag * 60 + _newMinuteValue - _oldMinute : _newMinuteValue - _oldMinute;
                _chgFlag = minuteCount;
                _addMinute = minuteCount;
            }

            // Year events are only raised inside the season branch. Before the season event it
            // calls the GameWorldManager singleton, which therefore must exist.
            if (_newSeason)
            {
                if (_newYear)
                {
                    if (_onYearChangedEvent != null) _onYearChangedEvent(_addYear);

                    instance.onSeasonYearChanged(true);
                }
                else
                {
                    instance.onSeasonYearChanged(false);
                }
                if (_onSeasonChangedEvent != null) _onSeasonChangedEvent(_addSeason);
            }
            if (_addDay != 0)
            {
                if (_onDayChangedEvent != null) _onDayChangedEvent(_addDay);
            }
            if (_addHour != 0)
            {
                if (_onHourChangedEvent != null) _onHourChangedEvent(_addHour);
            }
            // Listener slots are found from the new hour and minute plus the step size.
            if (_addMinute != 0)
            {
                _onMinuteChanged(_newHourValue, _newMinuteValue, _addMinute);
                if (_onMinuteChangedEvent != null) _onMinuteChangedEvent(_addMinute);
            }
        }

        /// <summary>
        /// Sets the clock to secTimer seconds without firing any event or listener.
        /// </summary>
        public void reset(double secTimer = 0)
        {
            _secTimer = 0;
            _secTimer += secTimer;
        }

        public void setDayToSeasonRatio(int r)
        {
            _ratio_dayToSeason = r;
        }

        public void onGameStart(bool isNewGame)
        {
        }

        /// <summary>
        /// Empties and drops every minute slot so listeners from the ended game are not called
        /// again; delegate event handlers are not cleared here.
        /// </summary>
        public void onGameEnded()
        {
            for (int i = 0; i < _listeners.Length; i++)
            {
                if (_listeners[i] != null)
                    _listeners[i].Clear();
                _listeners[i] = null;
            }
        }

        /// <summary>
        /// Calls the listeners in each slot this step crossed, from one minute after the old time
        /// up to the new time. Example: new time 00:01 with addMinute 2 gives a start of 0 * 60 + 1
        /// - 2 + 1 = 0, so slots 0 and 1 run.
        /// </summary>
        private void _onMinuteChanged(int newHour, int newMinute, int addMinute)
        {
            int lisIndex = newHour * 60 + newMinute - addMinute + 1;
            // When the step began on the previous day the start is negative and is wrapped from
            // the end: new time 00:00 with addMinute 2 gives -1, which becomes 1439.
            if (lisIndex < 0)
            {
                int abs = (-lisIndex) % _listeners.Length;
                lisIndex = _listeners.Length - abs;
            }
            for (int i = 0; i < addMinute; i++)
            {
                int listenerIndex = lisIndex + i;
                // On reaching slot 1440 the index wraps to 0; lisIndex is set to -i so later
                // iterations continue with 1, 2 and so on. In the example above, slots 1439 and 0
                // run.
                if (listenerIndex == _listeners.Length)
                {
                    listenerIndex = 0;
                    lisIndex = (-i);
                }

                List<IGameTimeListener> sublisArray = _listeners[listenerIndex];
                if (sublisArray != null)
                {
                    foreach (IGameTimeListener lis in sublisArray)
                    {
                        // Each listener gets the total minutes of the step, not 1; a negative
                        // addMinute runs no listeners at all.
                        lis.onTime(addMinute);
                    }
                }
            }
        }
    }

    #endregion

    #region 系统配置
    /// <summary>
    /// Tunable world settings, serializable so Unity can store them with the component.
    /// </summary>
    [System.Serializable]
    public class SystemConfig
    {
        // System Status //
        public bool pause = false;
        public bool player_ActLock = false;
        public bool player_changeSceneLock = false;
        public bool ui_speedUpBottom = false;
        private bool _speedUpLock = false;

        // Math Unit Ratio //
        public float ratio_gameTimeToReal = 60;
        /// <summary>
        /// Copied into GameTime every frame by update.
        /// </summary>
        public int ratio_dayToSeason = 1;

        // Game Time Unit Rate//
        public float rate_gameTime = 1f;

        // Character React //
        public float react_actSayChance = 30;
        public float react_actCycleSayChance = 2;

        // Event //
        public float event_MinCDTime = 1800;
        public float event_MaxCDTime = 18000;

        // Player Set //
        public float changeSceneCostTime = 1800;
        public int character2ndFaceAge = 12;

        // Character Talk
        public float characterTalkDist = 3f;
        public float characterTalkSpeed = 0.15f;
        public float characterTalkMinTime = 0.5f;

        // Audio //
        public float audio_rangeMin = 4;
        public float audio_rangeMax = 8;
        public float audio_fadeOutTime = 0.5f;
        public float audio_BgmVolume = 1f;
        public float audio_SoundEffectVolume = 1f;

        // UI Params //
        public float ui_zoomRate = 1f;

        // Guide Open Set //
        public bool ui_newGameGuide = true;

        // Horizon //
        public float horizon_zoomRate = 1f;

        // Goods //
        public float goods_actGroupAngle = 160;
        public float goods_actGroupRadius = 300;
        public float goods_actGroupSpacing = 130;

        /// <summary>
        /// Clock value in seconds that resetGameData starts a game from; 19080 s is 05:18 on day 0.
        /// </summary>
        public float gameInitTime = 19080;
        /// <summary>
        /// Game seconds per scaled real second when rate_gameTime is above 1; at a rate of 1 or
        /// below, ratio_gameTimeToReal is used instead.
        /// </summary>
        public float gameSpeedUpUnit = 60f;
        public float gameTimeMinSpeedUp = 10f;
        public float gameTimeMaxSpeedUp = 60f;
        public uint gameAnimMinSpeedUp = 5;
        public uint gameAnimMaxSpeedUp = 10;

        public float maxLightValue = 0.85f;

        /// <summary>
        /// Turning the lock on also resets rate_gameTime to 1; turning it off leaves the rate as it
        /// is.
        /// </summary>
        public bool speedUpLock
        {
            get { return _speedUpLock; }
            set 
            {
                _speedUpLock = value;
                if (_speedUpLock)
                    rate_gameTime = 1;
            }
        }
    }

    #endregion


    #region 日志系统规则方法
    /// <summary>
    /// Keys of the logic-rule conditions; the same strings are passed to ConditionData as their
    /// names.
    /// </summary>
    public const string NAME_COND_YearInRange = "年范围内";
    public const string NAME_COND_YearOutRange = "年范围外";
    public const string NAME_COND_SeasonSelect = "季节";
    public const string NAME_COND_TimeInRange = "时间范围内";
    public const string NAME_COND_TimeOutRange = "时间范围外";

    /// <summary>
    /// Inclusive year range, with valueList[0] as the lower bound and valueList[1] as the upper
    /// bound.
    /// </summary>
    private static ConditionData.Condition cond_yearInRange = (target, args) => 
        {
            int year = (target as GameWorldManager).gameTime.year;
            if (year >= args.valueList[0] && year <= args.valueList[1])
                return true;
            return false;
        };

    private static ConditionData.Condition cond_yearOutRange = (target, args) =>
        {
            int year = (target as GameWorldManager).gameTime.year;
            if (year < args.valueList[0] || year > args.valueList[1])
                return true;
            return false;
        };
    /// <summary>
    /// args.index is a season bit mask, checked by inSeason.
    /// </summary>
    private static ConditionData.Condition cond_season = (target, args) =>
        {
            return (target as GameWorldManager).inSeason(args.index);
        };
    /// <summary>
    /// valueList holds fromHour, fromMinute, toHour and toMinute, checked against the current clock
    /// by inTimeRange.
    /// </summary>
    private static ConditionData.Condition cond_time_InRange = (target, args) =>
    {
        return (target as GameWorldManager).inTimeRange((int)args.valueList[0], (int)args.valueList[1],
                                                        (int)args.valueList[2], (int)args.valueList[3]);
    };

    private static ConditionData.Condition cond_time_OutRange = (target, args) =>
    {
        return !((target as GameWorldManager).inTimeRange((int)args.valueList[0], (int)args.valueList[1],
                                                        (int)args.valueList[2], (int)args.valueList[3]));
    };

    public static Dictionary<string, ConditionData> _condDict = new Dictionary<string, ConditionData>() { 
        { NAME_COND_YearInRange, new ConditionData(
                NAME_COND_YearInRange, 
                ValueArgs.Type.ValueArray,
                new List<ArgsInputType>() { ArgsInputType.UIntRange }, cond_yearInRange) },
        { NAME_COND_YearOutRange, new ConditionData(
                NAME_COND_YearOutRange,
                ValueArgs.Type.ValueArray,
                 new List<ArgsInputType>() { ArgsInputType.UIntRange }, cond_yearOutRange) },
        { NAME_COND_SeasonSelect, new ConditionData(
                NAME_COND_SeasonSelect, 
                ValueArgs.Type.Index,
                new List<ArgsInputType>() { ArgsInputType.Season }, cond_season, "[0]季", true) },
        { NAME_COND_TimeInRange, new ConditionData(
                NAME_COND_TimeInRange, 
                ValueArgs.Type.ValueArray,
                new List<ArgsInputType>() { ArgsInputType.TimeRange }, cond_time_InRange)},
        { NAME_COND_TimeOutRange, new ConditionData(
                NAME_COND_TimeOutRange, 
                ValueArgs.Type.ValueArray,
                new List<ArgsInputType>() { ArgsInputType.TimeRange }, cond_time_OutRange)}
       };

    public const string NAME_FUNC_AddMinute = "增加分钟";

    /// <summary>
    /// Skips args.value minutes through the minute setter, which calls GameTime.update, so
    /// crossed-minute listeners and events fire. At 10:50, adding 20 passes 70 to the setter; r is
    /// 20, update(1200) runs and the clock reaches 11:10.
    /// </summary>
    private static FunctionData.Function func_addMinute = (target, args, count, buf) =>
        {
            (target as GameWorldManager).gameTime.minute += (int)(args.value);
            return true;
        };
    public static Dictionary<string, FunctionData> _funcDict = new Dictionary<string, FunctionData>() { 
        { NAME_FUNC_AddMinute, new FunctionData(
                NAME_FUNC_AddMinute, 
                ValueArgs.Type.Value,
                new List<ArgsInputType>() { ArgsInputType.Int }, func_addMinute, "时间流逝[0]分钟", false) }
       };

    #endregion



    /////////////////////////////////静态单例方法//////////////////////////////////
    private static GameWorldManager m_instance;

    public GameWorldManager.SystemConfig system;
    public GameWorldManager.GameTime gameTime;
    public GameEventManager eventManager = new GameEventManager();
    
    public GameSceneManager sceneManager;
    public GameCharacterManager characterManager;

    public Light worldLight;
    private Player m_player;
    /// <summary>
    /// Filled once by init with the listed items.
    /// </summary>
    private List<TBL_Item> m_allItems = new List<TBL_Item>(); // 所有物品数据

    /// <summary>
    /// Set to the clock's year by onGameDataLoaded.
    /// </summary>
    private int m_oldYear = 0;
    private float m_gameTimeSecTimer = 0;
    /// <summary>
    /// Game seconds passed in the latest onGameTimeUpdate.
    /// </summary>
    private float m_gameDeltaTime = 0;
    private GameAside m_timeChangeAside;
    private bool m_needUpdateTimeChangedAside = false;

    private AudioPlayer m_lightAudio;
    /// <summary>
    /// While above zero, update stops game time and character updates; closeTimeAside lowers it.
    /// </summary>
    public int gameAsideCount { get; set; }

    /// <summary>
    /// Reads the current scene's light manager, so a current scene must be set.
    /// </summary>
    public float mainLightValue { get { return sceneManager.currentScene.lightManager.currentMainLightValue; } }
    public float worldLightValue { get { return worldLight.intensity; } }

    public List<TBL_Item> allItems { get { return m_allItems; } }
    private bool m_sceneMakerMode = false;
    public bool SceneMakerMode
    { set { m_sceneMakerMode = value; } get { return m_sceneMakerMode; } }

    /// <summary>
    /// Set in Awake; it is null before any instance has woken, and the last one to wake replaces
    /// it.
    /// </summary>
    public static GameWorldManager instance
    {
        get
        {
            return m_instance;
        }
    }

    /// <summary>
    /// 获得玩家对象
    /// </summary>
    public Player player
    {
        get { return m_player; }
    }

    /// <summary>
    /// 游戏中时间变化量
    /// </summary>
    public float gameDeltaTime
    {
        get { return m_gameDeltaTime; }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    void Awake()
    {
        m_instance = this;
        // Needs a child named MainLightAudioPlayer that carries an AudioPlayer.
        m_lightAudio = transform.FindChild("MainLightAudioPlayer").GetComponent<AudioPlayer>();
    }

    // Use this for initialization
	void Start () {
	    
	}
	

    /// <summary>
    /// 主逻辑
    /// </summary>
	void Update () 
    {
        // Keeps the light audio volume in step with the sound-effect volume setting every frame.
        m_lightAudio.volumeSystemRate = system.audio_SoundEffectVolume;
	}

    /// <summary>
    /// Must run after Awake and before update. Returns false if scene data fails to load (that step
    /// is skipped in scene maker mode) or no Player component is found. It then loads player
    /// attributes, sets up characters with the player, registers the scene callbacks, leaves
    /// characters inactive, builds the item list, and attaches nodes to the logic tree.
    /// </summary>
    public bool init()
    {
        if (!m_sceneMakerMode)
        {
            if (!sceneManager.loadData())
            {
                Debug.LogError("Not found GameScene Data!!!");
                return false;
            }
        }

        // The player is the child object named Player.
        m_player = transform.FindChild("Player").GetComponent<Player>();

        if (m_player == null)
        {
            Debug.LogError("Not found player!!!");
            return false;
        }

        m_player.attributeDict = AttributeObject.CreateByConfig(DataPathManager.logicData + "attribute.dat");


        characterManager.init(this, m_player);


        sceneManager.registerSceneEvent(_beforeGameSceneChange, _onGameSceneChanged);

        // Characters are left inactive after init.
        characterManager.setActive(false);

        if (!SceneMakerMode)
        {
            // 关于物品属性
            Dictionary<int, TBL_Item> itemDict = TableDataManager<TBL_Item>.instance.getTbls();

            foreach (TBL_Item item in itemDict.Values)
            {
                // An item is kept only when Func.IsSomeValueInMask(Flag, 1) is false and its name
                // is not empty.
                if (!Func.IsSomeValueInMask(item.Flag, 1))
                {
                    if (item.Name != string.Empty)
                    {
                        m_allItems.Add(item);
                    }
                }
            }
        }

        // Four sibling nodes go directly under the root: the player, this manager, the scene
        // manager and the event manager.
        IndexNode<ILogicObject> top = LogicManager.instance.root;
        IndexNode<ILogicObject> index = m_player.createIndexNode();
        index.setParent(top);

        index = this.createIndexNode();
        index.setParent(top);

        index = sceneManager.createIndexNode();
        index.setParent(top);

        index = eventManager.createIndexNode();
        index.setParent(top);

        return true;
    }

    /// <summary>
    /// 主逻辑3D状态下5F
    /// </summary>
    public void update(float deltaTime)
    {
        // The day ratio is pushed even while paused, so a config change takes effect before time
        // moves again.
        gameTime.setDayToSeasonRatio(system.ratio_dayToSeason);
        if (system.pause || gameAsideCount > 0 || eventManager.onEvent) return;
        // At rate 1 with deltaTime 0.02, the game gets 0.02 * 60 = 1.2 seconds. At rate 10 it gets
        // 0.2 * gameSpeedUpUnit 60 = 12 seconds, and characters receive the scaled 0.2.
        float gameTimeDelta = deltaTime * system.rate_gameTime;
        float gameDeltaTime = gameTimeDelta * (system.rate_gameTime > 1 ? system.gameSpeedUpUnit : system.ratio_gameTimeToReal);

        // Characters get scaled real time, while everything in onGameTimeUpdate gets game seconds.
        characterManager.update(gameTimeDelta);
        onGameTimeUpdate(gameDeltaTime);
    }

    /// <summary>
    /// 游戏时间
    /// </summary>
    public void onGameTimeUpdate(float gameDeltaTime)
    {
        // The clock advances first, so scenes, characters, events, light and music all see the new
        // time; sceneManager.currentScene must not be null.
        m_gameDeltaTime = gameDeltaTime;
        gameTime.update(gameDeltaTime);
        sceneManager.currentScene.update(gameDeltaTime);
        sceneManager.onGameTimeUpdate(gameDeltaTime);
        characterManager.onGameTimeUpdate(gameDeltaTime);
        this.eventManager.update(gameDeltaTime);

        _updateLight();
        _updateBgm();
    }

    /// <summary>
    /// Called by GameTime.update on a season change. Row 0 gets the season name, indexed by season
    /// 0 to 3. Row 1 lists the player's buffs whose flag passes mask 2, one per line. On a new
    /// year, row 2 gets the age line, and row 3 gets the age table text when a row exists for that
    /// age. The aside then starts.
    /// </summary>
    public void onSeasonYearChanged(bool yearChanged)
    {
        m_needUpdateTimeChangedAside = true;
        m_timeChangeAside = PrefabFactory.instance.create<GameAside>
                    (DataPathManager.resPrefabLoadPath + "Aside/TimeUpdateAside");
        string[] title = new string[] { "春", "夏", "秋", "冬" };
        m_timeChangeAside.setText(0, 0, title[gameTime.season]);
        string buffs = string.Empty;
        // 计算buff
        foreach (var b in player.buffController.buffs)
        {
            if (Func.IsSomeValueInMask(b.tblData.Flag, 2))
            {
                if (buffs != string.Empty)
                    buffs += '\n';
                buffs += b.tblData.Name;
            }
        }
        m_timeChangeAside.setText(0, 1, buffs);
        // Rows 2 and 3 are cleared first, so a season-only change shows nothing there.
        m_timeChangeAside.setText(0, 2, string.Empty);
        m_timeChangeAside.setText(0, 3, string.Empty);
        if (yearChanged)
        {
            m_timeChangeAside.setText(0, 2, "你" + player.info.Age.value + "岁了");
            Dictionary<int, TBL_HumanAgeRate> tbls = TableDataManager<TBL_HumanAgeRate>.instance.getTbls();
            TBL_HumanAgeRate data;
            if (tbls.TryGetValue((int)player.info.Age.value, out data))
            {
                m_timeChangeAside.setText(0, 3, data.AsideText);
            }
        }
        m_timeChangeAside.start();
    }

    /// <summary>
    /// Destroys the aside and lowers gameAsideCount; once the field is null, further calls do
    /// nothing.
    /// </summary>
    public void closeTimeAside()
    {
        if (m_timeChangeAside != null)
        {
            m_timeChangeAside.destroy();
            m_timeChangeAside = null;
            gameAsideCount--;
        }
    }

    /// <summary>
    /// Unlocks speed-up, sets the clock to gameInitTime without firing events, then rerolls player
    /// and NPC data.
    /// </summary>
    public void resetGameData()
    {
        system.speedUpLock = false;
        gameTime.reset(this.system.gameInitTime);
        _resetPlayerInfo();
        _resetNpcInfo();
    }

    #region 通知
    public void _beforeGameSceneChange()
    {
    }

    /// <summary>
    /// Start goes scenes, characters, events, clock; onGameEnded runs the same four in reverse.
    /// </summary>
    public void onGameStart(bool isNewGame)
    {
        sceneManager.onGameStart(isNewGame);
        characterManager.onGameStart(isNewGame);
        eventManager.onGameStart(isNewGame);
        gameTime.onGameStart(isNewGame);
    }

    public void onGameEnded()
    {
        gameTime.onGameEnded();
        eventManager.onGameEnded();
        characterManager.onGameEnded();
        sceneManager.onGameEnded();
    }

    /// <summary>
    /// Registered with the scene manager in init and passes the new current scene to the
    /// characters.
    /// </summary>
    public void _onGameSceneChanged()
    {
        characterManager.onGameSceneChanged(sceneManager.currentScene);
    }
    #endregion

    /// <summary>
    /// 计算物品卖出价格
    /// </summary>
    public float getItemSellCost(ItemGoods ig)
    {
        // Sell price is 80% of the buy price, rounded to one decimal; a buy price of 12.5 gives
        // 10.
        return (float)(Math.Round(getItemBuyCost(ig) * 0.8f, 1));
    }

    /// <summary>
    /// 计算物品购买价格
    /// </summary>
    public float getItemBuyCost(ItemGoods ig)
    {
        // exRatio follows the remaining durability and duRatio the remaining lifetime. Each is
        // only used when the table value is positive and never drops below 0.1.
        float exRatio = 1f;
        if (ig.itemData.Durability > 0)
        {
            exRatio = ig.durability / ig.itemData.Durability;
            if (exRatio < 0.1f) exRatio = 0.1f;;
        }
        float duRatio = 1f;
	    if (ig.itemData.Time > 0)
	    {
		    duRatio = ig.lifeTime / ig.itemData.Time;
	        if (duRatio < 0.1f) duRatio = 0.1f;
	    }
        float ret = 0f;
        // If only one ratio differs from 1, it scales Cost alone; if both differ, they are
        // averaged. With ratios 0.4 and 0.8 and Cost 10, that is round(2 + 4) = 6, times count.
        // With both at 1 it is Cost * count.
        if (exRatio == 1f)
            ret = (float)(Math.Round(duRatio * ig.itemData.Cost, 1)) * ig.count;
        else if (duRatio == 1f)
            ret = (float)(Math.Round(exRatio * ig.itemData.Cost, 1)) * ig.count;
        else
            ret = (float)(Math.Round(exRatio * 0.5f * ig.itemData.Cost + duRatio * 0.5f * ig.itemData.Cost, 1)) * ig.count;

        return ret;
    }

    /// <summary>
    /// 获得剩余时间
    /// </summary>
    /// <param name="sec">传入剩余秒数(单位秒)</param>
    public string getTimeRemainingText(float sec)
    {
        // Splits the time into days, hours and minutes and skips zero parts. 90061 s is 1501
        // minutes, which gives 1 day, 1 hour and 1 minute. Under a minute, or a negative input,
        // gives the under-one-minute text.
        string ret = string.Empty;
        int minute = (int)(sec / 60);
        int day = minute / (24 * 60);
        minute = minute % (24 * 60);
        int hour = minute / 60;
        minute = minute % 60;
        if (day > 0)
            ret += day + "天";
        if (hour > 0)
            ret += hour + "时";
        if (minute > 0)
            ret += minute + "分";
        if (ret == string.Empty)
            ret = "<1分";

        return ret;
    }

    /// <summary>
    /// 判断当前时间是否在某个time range之中
    /// </summary>
    /// <param name="fromHour">起始小时</param>
    /// <param name="fromMinute">起始分钟</param>
    /// <param name="toHour">终止小时</param>
    /// <param name="toMinute">终止分钟</param>
    public bool inTimeRange(int fromHour, int fromMinute, int toHour, int toMinute)
    {
        // Ranges may cross midnight, and both ends are inclusive. For 19:00 to 07:00, from is 1140
        // and to is 420 + 1440 = 1860. At 02:00, current 120 becomes 1560, which is inside.
        int current = gameTime.hour * 60 + gameTime.minute;
        int from = fromHour * 60 + fromMinute;
        int to = toHour * 60 + toMinute;
        if (to < from) to += (24 * 60);
        if (current < from) current += (24 * 60);
        if (current < from || current > to)
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// True when the clock is at hour:minute or passed it fewer than addMinute minutes ago,
    /// counting back across midnight. At 00:03 with target 23:59 and addMinute 5, passed is ((0 -
    /// 23) * 60 + 3 - 59 + 1440) % 1440 = 4, so the result is true.
    /// </summary>
    public bool onTime(int addMinute, int hour, int minute)
    {
        // 目标时刻到现在的分钟数（可跨小时、跨日）
        int passed = ((gameTime.hour - hour) * 60 + gameTime.minute - minute + 24 * 60) % (24 * 60);
        if (passed == 0) return true;
        if (passed < addMinute) return true;
        return false;
    }

    /// <summary>
    /// Same test as the other inTimeRange, but on the given hour and minute instead of the clock.
    /// </summary>
    public bool inTimeRange(int fromHour, int fromMinute, int toHour, int toMinute, int hour, int minute)
    {
        int current = hour * 60 + minute;
        int from = fromHour * 60 + fromMinute;
        int to = toHour * 60 + toMinute;
        if (to < from) to += (24 * 60);
        if (current < from) current += (24 * 60);
        if (current < from || current > to)
        {
            return false;
        }
        return true;
    }

    private void _updateBgm()
    {
        // Night music from 19:00 through 07:00 inclusive, otherwise normal music; this runs on
        // every game-time update.
        if (inTimeRange(19, 00, 7, 00))
        {
            MainGame.instance.playAudio(GameMusicParser.Index.NIGHT);
        }
        else
        {
            MainGame.instance.playAudio(GameMusicParser.Index.NORMAL);
        }
    }

    /// <summary>
    /// 世界光照逻辑
    /// 4:00 - 21:00 渐变
    /// </summary>
    private void _updateLight()
    {
        // Outside 04:00 to 21:00 the world light is off.
        if (inTimeRange(4, 0, 21, 0))
        {
            worldLight.intensity = _outdoorLightValue(4, 21);
        }
        else
        {
            worldLight.intensity = 0;
        }
    }

    /// <summary>
    /// Half a sine over the span: 0 at from, maxLightValue at the midpoint, 0 at to. At 12:30, (8.5
    /// / 17) * pi gives sin(pi/2) = 1, so with default settings the intensity is 0.85.
    /// </summary>
    private float _outdoorLightValue(float from, float to)
    {
        float hour = (gameTime.hour - from + (float)gameTime.minute / 60);
        float ratio = hour / (to - from);
        return Mathf.Sin(ratio * Mathf.PI) * system.maxLightValue;
    }

    public void playLightAudio()
    {
        m_lightAudio.playAudio(0);
    }

    public void onGameDataLoaded()
    {
        m_oldYear = gameTime.year;
    }

    /// <summary>
    /// Rerolls the player: id 1, face age type 0 and fresh attributes. HomeRelationship and
    /// HomeSalary are random from 0 to 100. Salary grade 3 or below picks home 1001, 7 or below
    /// picks 1002, and higher picks 1003. That home is added to the scene list, and its scene
    /// becomes the default scene.
    /// </summary>
    private void _resetPlayerInfo()
    {
        m_player.resetInfo();
        m_player.cId = 1;
        m_player.faceAgeType = 0; // 幼年

        m_player.initAttributes();
        m_player.info.HomeRelationship.value = UnityEngine.Random.Range(0, 101);
        m_player.info.HomeSalary.value = UnityEngine.Random.Range(0, 101);
        if (m_player.info.HomeSalary.grade <= 3)
        {
            m_player.subInfo.homeId = 1001;
            m_player.subInfo.sceneList.Add(1001);
        }
        else if (m_player.info.HomeSalary.grade <= 7)
        {
            m_player.subInfo.homeId = 1002;
            m_player.subInfo.sceneList.Add(1002);
        }
        else
        {
            m_player.subInfo.homeId = 1003;
            m_player.subInfo.sceneList.Add(1003);
        }
        m_player.changeHome(m_player.subInfo.homeId);
        sceneManager.defaultScene = sceneManager.findScene(GameSceneManager.SceneType.Home, m_player).name;
    }

    /// <summary>
    /// Resets every NPC in characterManager.npcList and gives EI, SN, FT and PJ new values from
    /// Func.RandomNumberExclusiveZero(100).
    /// </summary>
    private void _resetNpcInfo()
    {
        foreach (Npc npc in characterManager.npcList)
        {
            npc.resetInfo();
            npc.info.EI = Func.RandomNumberExclusiveZero(100);
            npc.info.SN = Func.RandomNumberExclusiveZero(100);
            npc.info.FT = Func.RandomNumberExclusiveZero(100);
            npc.info.PJ = Func.RandomNumberExclusiveZero(100);
        }
    }

    #region 逻辑塔继承
    /// <summary>
    /// Node name used by createIndexNode in the logic tree.
    /// </summary>
    public string titleName
    {
        get { return "世界"; }
    }

    public IndexNode<ILogicObject> createIndexNode()
    {
        return new IndexNode<ILogicObject>(titleName, this);
    }

    public Dictionary<string, ConditionData> conditionDict
    {
        get { return _condDict; }
    }

    public Dictionary<string, FunctionData> functionDict
    {
        get { return _funcDict; }
    }

    /// <summary>
    /// Mask 0 matches any season; otherwise season n is tested with the value 1 &lt;&lt; n through
    /// Func.IsSomeValueInMask.
    /// </summary>
    public bool inSeason(int maskValue)
    {
        if (maskValue == 0) 
            return true;
        switch (gameTime.season)
        {
            case 0:
                return Func.IsSomeValueInMask(1, maskValue);
            case 1:
                return Func.IsSomeValueInMask(2, maskValue);
            case 2:
                return Func.IsSomeValueInMask(4, maskValue);
            case 3:
                return Func.IsSomeValueInMask(8, maskValue);
        }
        return false;
    }
    #endregion
}
