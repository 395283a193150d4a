/*
 * Runs the in-game stage. On init it caches the world singletons and wires the HUD buttons to
 * their handlers. On enter it subscribes to scene, player, pack and event callbacks, and on leave
 * it releases them and closes the panels. Each frame _onUpdate advances the world, reads keyboard
 * and touch input, follows the player with the camera, drives the scene-change curtain state
 * machine and refreshes the need, attribute, buff and map/skill UI. Player callbacks turn stat,
 * skill, money, item and event results into floating popups on the player's canvas, and gain tips
 * are queued hidden and revealed one per interval. A command line lets typed commands edit buffs,
 * time, items, money and logic values.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// 游戏场景阶段主管理脚本，负责管理游戏阶段下的所有逻辑管理类
/// 但没有使用多态动态管理是因为方便每个管理类单独拥有不同的函数
/// 还有因为你不知道在一个场景下的系统类会有哪几种.......蛋疼的艹
/// </summary>
public class GameSceneStage : StageManager.Stage
{
    /// <summary>
    /// Phases of a scene change, advanced by _updateChangeSceneEvent. OpenCurtain fades the curtain
    /// in. OnChanging waits changeSceneTime with the screen covered. CloseCurtain fades it out.
    /// Null means no transition is running.
    /// </summary>
    public enum ChangeSceneState : int
    {
        Null = 0,
        OpenCurtain,
        OnChanging,
        CloseCurtain,
    }

    /// <summary>
    /// Seconds each curtain fade lasts. Both fade timers start from this value and the curtain
    /// alpha is computed as a fraction of it.
    /// </summary>
    public float curtainTime = 0.3f;
    /// <summary>
    /// Seconds the screen stays fully covered between fade-in and fade-out, before
    /// _onPlayerChangeSceneEnd swaps to the stored next scene.
    /// </summary>
    public float changeSceneTime = 0.5f;
    /// <summary>游戏场景的ui</summary>
    public GameSceneUI2 gameUI;
    public int fontSize_act = 24;
    public int fontSize_actClass = 28;
    /// <summary>
    /// Font size given to each buff button label that _resetBuffUI creates.
    /// </summary>
    public int fontSize_buff = 24;

    /// <summary>
    /// Prefab cloned once per shown buff each time the buff bar is rebuilt.
    /// </summary>
    public Button uiObjBuffBtn;
    public Slider uiObjTaskBuffSlider;
    /// <summary>
    /// Styling read by _showTips. The title size and color apply to the first line only when the
    /// box has two or more lines. Width, minimum height and the two spacings are passed to the
    /// adaptive text box.
    /// </summary>
    public int tips_titleFontSize = 28;
    public int tips_fontSize = 26;
    public int tips_width = 380;
    public int tips_minHeight = 200;
    public int tips_marginSpacing = 10;
    public int tips_textSpacing = 10;
    public Color tips_bkgColor = Color.white;
    public Color tips_titleColor = Color.yellow;
    public Color tips_descColor = Color.black;
    /// <summary>
    /// Prefabs for the floating popups spawned on the player's canvas: skill experience gain, main
    /// stat gain, money/item/event tips and skill level-up.
    /// </summary>
    public GameObject SkillExpUpObj;
    public GameObject StatUpObj;
    /// <summary>
    /// Seconds after which a cached stat popup reference is dropped. Until then further gains of
    /// that stat are added into the same popup; after it, the next gain spawns a new popup.
    /// </summary>
    public float MaxHandleStatObjTime;
    public GameObject PlayerGetSomeTips;
    /// <summary>
    /// Minimum seconds between revealing queued gain tips, and the vertical gap placed between a
    /// revealed tip and the one revealed after it.
    /// </summary>
    public float GetSomeTipsSpaceTime;
    public float GetSomeTipsSpaceHeight;
    public GameObject SkillLvUpObj;

    private MainGame m_mainGame;
    private GameWorldManager m_world;
    private Player m_player;
    private GameSceneManager m_sceneManager;
    private GameCharacterManager m_characterManager;
    //当前是否处于加速时间状态下
    private bool m_onSpeedUpHourDown = false;
    private bool m_onSpeedUpMinuteDown = false;

	private Color hp_color = Color.green;
    private Color sp_color = Color.cyan;

    /// <summary>
    /// Tips created hidden by the money, item and event-result handlers. _onUpdate shows and
    /// removes the head of this list once per GetSomeTipsSpaceTime.
    /// </summary>
    private List<GameObject> PlayerGetSomeTipsList = new List<GameObject>();

    //切换场景相关的变量
    private ChangeSceneState m_changeSceneState = ChangeSceneState.Null;
    /// <summary>关闭场景遮罩倒计时</summary>
    private float m_closeCurtainTimer = 0f;
    /// <summary>打开场景遮罩倒计时</summary>
    private float m_openCurtainTimer = 0f;
    /// <summary>切换场景的timer</summary>
    private float m_changeSceneTimer = 0f;
    /// <summary>提示框的计时器</summary>
    private float m_tipsTimer = 0f;
    /// <summary>下个游戏场景的记录</summary>
    private GameScene m_nextGameScene;

    /// <summary>显示新手游戏引导,毕竟情况特殊....</summary>
    private bool m_newGameGuide;
    /// <summary>行为UI的锁没有必要独立在manager类里,因为它暂时只被游戏阶段这个类需要</summary>
    private bool m_actUIlocked;
    /// <summary>
    /// Last zoom rate applied to the canvas scaler. _onUpdate compares it with the system setting
    /// and rescales only when the two differ.
    /// </summary>
    private float m_uiZoomRate = 1f;
    /// <summary>
    /// Set on the first scene change after a save is loaded, so that change keeps the loaded player
    /// position instead of moving the player to the gateway. Cleared in _onLeave.
    /// </summary>
    private bool m_isLoadPlayerData = false;
    /// <summary>
    /// Dirty flag raised by buff events and scene changes. _onUpdate consumes it, so several buff
    /// changes in one frame cause a single rebuild.
    /// </summary>
    private bool m_needUpdateBuffUI = false;
    private UI_AdaptiveTextBox m_uiAdaptiveTextBox;
    /// <summary>当前选中的BUFF按钮</summary>
    private GameObject m_uiCurrentBuffBtn;
    private float m_defaultTipsHeight;

    /// <summary>
    /// Stat popups that still accept further gains, each with the seconds it has been held. A
    /// reference is reused until its time exceeds MaxHandleStatObjTime.
    /// </summary>
    private GameObject ConstitutionUpObj;
    private float HandleConstitutionObjTime = 0;
    private GameObject WisdomUpObj;
    private float HandleWisdomObjTime = 0;
    private GameObject CharismaUpObj;
    private float HandleCharismaObjTime = 0;
    /// <summary>
    /// Skill experience popups keyed by skill name. An entry is reused while its object exists and
    /// is removed when a level-up popup replaces it.
    /// </summary>
    private Dictionary<string, GameObject> HandSkillObj = new Dictionary<string, GameObject>();

    /// <summary>
    /// Seconds since the last tip reveal, compared against GetSomeTipsSpaceTime.
    /// </summary>
    private float PlayerGetSomeTipsCountTime = 0;

    private Camera m_mainCamera;
    private CanvasScaler m_canvasScaler;

    private List<string> m_startupTextList = new List<string>();

    /// <summary>
    /// Caches the world managers and hooks every HUD event once. Returns false, which fails
    /// initialization, when no GameSceneUI2 is found among the children. The handlers and fields
    /// set here are used by every later method, so this must succeed before the stage is entered.
    /// </summary>
    protected override bool _onInit()
    {
        m_mainGame = MainGame.instance;
        m_world = GameWorldManager.instance;
        m_sceneManager = m_world.sceneManager;
        m_characterManager = m_world.characterManager;
        m_player = m_world.player;
        // Both action callbacks save the game. They are registered at init and are not released in
        // _onLeave, so they stay subscribed while the stage is left and re-entered.
        m_player.actController.registerActionStartEvent(_onPlayerActionStart);
        m_player.actController.registerActionEndedEvent(_onPlayerActionEnded);

        gameUI = GetComponentInChildren<GameSceneUI2>();
        if (gameUI == null)
        {
            Debug.LogError("Not found GameSceneUI!");
            return false;
        }

        m_mainCamera = Camera.main;
        m_canvasScaler = gameUI.GetComponent<CanvasScaler>();
        m_defaultTipsHeight = gameUI.uiTips.sizeDelta.y;

        //背包按钮点击事件
        EventTriggerListener.Get(gameUI.uiGoodsPackBtn.gameObject).onClick += onGoodsPackBtnClicked;
        //加速按钮
        _setCurrentSpeedUpBtn(true);
        // Pressing and releasing each speed-up button holds and ends fast game time. F1 and F2
        // drive the same handlers from _onUpdate.
        var et = EventTriggerListener.Get(gameUI.uiSpeedUpHourBtn.gameObject);
        et.onDown += onSpeedUpHourBtnDown;
        et.onUp += onSpeedUpHourBtnUp;
        et = EventTriggerListener.Get(gameUI.uiSpeedUpMinuteBtn.gameObject);
        et.onDown += onSpeedUpMinuteBtnDown;
        et.onUp += onSpeedUpMinuteBtnUp;
        _setCurrentSpeedUpBtn(false);
        et = EventTriggerListener.Get(gameUI.uiSpeedUpHourBtn.gameObject);
        et.onDown += onSpeedUpHourBtnDown;
        et.onUp += onSpeedUpHourBtnUp;
        et = EventTriggerListener.Get(gameUI.uiSpeedUpMinuteBtn.gameObject);
        et.onDown += onSpeedUpMinuteBtnDown;
        et.onUp += onSpeedUpMinuteBtnUp;

        //角色属性:体质,智慧,魅力
        et = EventTriggerListener.Get(gameUI.uiConstitution.gameObject);
        et.onDown += _onConstitutionBtnDown;
        et.onUp += _onUITipsBtnUp;
        et = EventTriggerListener.Get(gameUI.uiWisdom.gameObject);
        et.onDown += _onWisdomBtnDown;
        et.onUp += _onUITipsBtnUp;
        et = EventTriggerListener.Get(gameUI.uiCharisma.gameObject);
        et.onDown += _onCharismaBtnDown;
        et.onUp += _onUITipsBtnUp;
        //需求
        et = EventTriggerListener.Get(gameUI.uiNeedHunger.gameObject);
        et.onDown += _onHungerBtnDown;
        et.onUp += _onUITipsBtnUp;
        et = EventTriggerListener.Get(gameUI.uiNeedSleep.gameObject);
        et.onDown += _onSleepBtnDown;
        et.onUp += _onUITipsBtnUp;
        et = EventTriggerListener.Get(gameUI.uiNeedClean.gameObject);
        et.onDown += _onCleanBtnDown;
        et.onUp += _onUITipsBtnUp;
        et = EventTriggerListener.Get(gameUI.uiNeedAmusement.gameObject);
        et.onDown += _onAmusementBtnDown;
        et.onUp += _onUITipsBtnUp;
        et = EventTriggerListener.Get(gameUI.uiNeedFeeling.gameObject);
        et.onDown += _onFeelingBtnDown;
        et.onUp += _onUITipsBtnUp;
        et = EventTriggerListener.Get(gameUI.uiNeedSex.gameObject);
        et.onDown += _onSexBtnDown;
        et.onUp += _onUITipsBtnUp;

        //游戏设置按钮事件
        et = EventTriggerListener.Get(gameUI.uiGameSettingBtn.gameObject);
        et.onClick += onGameSettingBtnClicked;
        //技能按钮事件
        et = EventTriggerListener.Get(gameUI.uiSkillBtn.gameObject);
        et.onClick += _onShowSkillUIBtnClicked;
        //地图按钮事件
        et = EventTriggerListener.Get(gameUI.uiMapBtn.gameObject);
        et.onClick += _onShowMapUIBtnClicked;

        //命令行事件
        gameUI.uiCommand.onEndEdit.AddListener(onCommand);

        m_uiAdaptiveTextBox = gameUI.uiTips.GetComponent<UI_AdaptiveTextBox>();

        gameUI.uiMap.init();

        // Starts the counter full so the first queued tip is revealed without waiting an interval.
        PlayerGetSomeTipsCountTime = GetSomeTipsSpaceTime;

        //开启OnOffTextList时隐藏命令行输入的文本
        if (MainGame.instance.OnOffTextList)
        {
            // Only the alpha changes, so the field still takes input and still raises onEndEdit.
            gameUI.uiCommand.GetComponentInChildren<Text>().color = new Color(0f, 0f, 0f, 0f);
        }

        return true;
    }

    protected override void _onRelease()
    {
        //nothing to do...    
    }

    /// <summary>
    /// Subscribes to the scene manager, player, pack and event manager each time the stage is
    /// entered. _onLeave releases the same set, so any handler added here needs a matching release
    /// there, or it would be attached twice on the next enter.
    /// </summary>
    protected override void _onEnter()
    {
        gameUI.uiSkill.init(m_player.skillManager);

        m_tipsTimer = 0f;

        m_characterManager.setActive(true);
        m_sceneManager.registerSceneEvent(_beforeSceneChange, _onSceneChanged);
        // The argument is true for a new game and false when a save is being loaded.
        m_sceneManager.init(!m_mainGame.isLoadSaveData);

        //监听player的移动事件
        m_player.registerMoveEvent(_onPlayerMoveStart, _onPlayerMoveEnded);
        m_player.registerBuffEvent(_onPlayerBuffUpdate);
        m_player.registerPlayerInfoChangedEvent(_onPlayerConstitutionChanged, _onPlayerWisdomChanged, _onPlayerCharismaChanged, _onPlayerHungerChanged, _onPlayerSleepChanged, _onPlayerCleanChanged, _onPlayerAmusementChanged, _onPlayerFeelingChanged, _onPlayerSexChanged, _onPlayerSkillLvUp, _onPlayerSkillExpAdded);
        m_player.registerLeaveSceneEvent(_onPlayerChangeSceneStart);
        m_player.goodsPack.registerEvent(_onPlayerPackAddItem, _onPlayerPackRemoveItem, _onPlayerPackFull);
        m_player.registerMoneyChanged(_onPlayerMoneyChanged);

        // The default scene is entered only when scenes exist and none is current yet. For a new
        // game the player is then placed at fixed start coordinates, while a loaded game keeps its
        // saved position.
        if (m_sceneManager.scenes.Count > 0)
        {
            if (m_sceneManager.currentScene == null)
            {
                m_sceneManager.changeScene(m_sceneManager.defaultScene);
                if (!m_mainGame.isLoadSaveData)
                {
                    //刚初始化时直接移动到指定位置
                    m_player.immediatelyMoveTo(2010, 1, 1000);
                }
            }
        }

        PrefabFactory.instance.releaseAssets();

        if (!m_mainGame.isLoadSaveData)
        {
            // The guide is shown once, later in _onUpdate, when the system setting allows it and
            // the game clock's seconds reach 5.
            m_newGameGuide = true;
        }

        // Grade icons are set once here. Later grade changes arrive through the player info
        // callbacks, while the fill ratios are refreshed every frame.
        _updatePlayerNeedGrade();

        m_world.eventManager.onEventTriggerEvent += _onEventTrigger;
        m_world.eventManager.onEventResultEvent += _onEventResult;

        gameUI.uiPack.init(m_player.goodsPack);
    }

    /// <summary>
    /// Undoes _onEnter. It detaches event handlers, closes and clears panels and floating popups,
    /// resets the curtain state and the speed-up flags, releases the scene manager and stops audio.
    /// </summary>
    protected override void _onLeave()
    {
        m_world.eventManager.onEventTriggerEvent -= _onEventTrigger;
        m_world.eventManager.onEventResultEvent -= _onEventResult;

        gameUI.uiSkill.gameObject.SetActive(false);
        gameUI.uiMap.close();
        gameUI.uiPack.close();
        gameUI.uiPack.clear();
        _clearValueUpEffect();
        m_changeSceneState = ChangeSceneState.Null;
        gameUI.uiTextRoller.clear();

        m_onSpeedUpHourDown = false;
        m_onSpeedUpMinuteDown = false;

        m_sceneManager.releaseSceneEvent(_beforeSceneChange, _onSceneChanged);
        m_player.onLeaveGameSceneStage();
        m_player.releaseMoveEvent(_onPlayerMoveStart, _onPlayerMoveEnded);
        m_player.releaseBuffEvent(_onPlayerBuffUpdate);
        m_player.releasePlayerInfoChangedEvent(_onPlayerConstitutionChanged, _onPlayerWisdomChanged, _onPlayerCharismaChanged, _onPlayerHungerChanged, _onPlayerSleepChanged, _onPlayerCleanChanged, _onPlayerAmusementChanged, _onPlayerFeelingChanged, _onPlayerSexChanged, _onPlayerSkillLvUp, _onPlayerSkillExpAdded);
        m_player.releaseLeaveSceneEvent(_onPlayerChangeSceneStart);
        m_player.goodsPack.releaseEvent(_onPlayerPackAddItem, _onPlayerPackRemoveItem, _onPlayerPackFull);
        m_player.releaseMoneyChanged(_onPlayerMoneyChanged);
        m_characterManager.setActive(false);
        m_sceneManager.release();

        // Reset so that, after a later load, the first scene change again keeps the saved
        // position.
        m_isLoadPlayerData = false;

        MainGame.instance.stopAudio();
    }

    /// <summary>
    /// Per-frame driver. The world is advanced first, and input, camera, curtain, tips and HUD
    /// refreshes then read its new state.
    /// </summary>
    protected override void _onUpdate(float deltaTime)
    {
        // F1 mirrors the minute speed-up button and F2 the hour button. Key down starts fast time
        // and key up restores the rate, under the same guards as the buttons.
        if (Input.GetKeyDown(KeyCode.F1))
        {
            onSpeedUpMinuteBtnDown();
        }
        if (Input.GetKeyDown(KeyCode.F2))
        {
            onSpeedUpHourBtnDown();
        }
        if (Input.GetKeyUp(KeyCode.F1))
        {
            onSpeedUpMinuteBtnUp();
        }
        if (Input.GetKeyUp(KeyCode.F2))
        {
            onSpeedUpHourBtnUp();
        }

        // The reference resolution is 1920x1080 divided by the zoom rate. A rate of 2 gives
        // 960x540 and a rate of 0.5 gives 3840x2160.
        if (m_uiZoomRate != m_world.system.ui_zoomRate)
        {
            m_uiZoomRate = m_world.system.ui_zoomRate;
            m_canvasScaler.referenceResolution = new Vector2(1920, 1080) / m_uiZoomRate;
        }

        m_world.update(deltaTime);

        if (m_sceneManager.currentScene != null)
        {
            //处理输入事件
            if (!gameUI.uiCommand.isFocused && !m_world.system.pause && !m_world.eventManager.locked && !m_world.system.player_changeSceneLock)
            {
                // M, S and B toggle the map, skill and pack panels on key release. They are
                // ignored while the command field has focus, while paused, during an event lock or
                // while a scene change is locked.
                if (Input.GetKeyUp(KeyCode.M))
                {
                    _onShowMapUIBtnClicked();
                }
                if (Input.GetKeyUp(KeyCode.S))
                {
                    _onShowSkillUIBtnClicked();
                }
                if (Input.GetKeyUp(KeyCode.B))
                {
                    onGoodsPackBtnClicked();
                }
            }
            //只处理单点触控
            if (Input.touchCount > 0)
            {
                // A touch that begins outside any UI element cancels the player's actions and
                // starts a move, but only while the player can act.
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) && m_player.canDoAct)
                    {
                        m_player.cancelAllAct();
                        m_player.move();
                    }
                }
            }

            Camera.main.transform.position = m_mainGame.revisePosWithCamera(m_player.transform.position);
        }

        //更新角色属性UI
        _updateCharacterAttributeUI();

        //切换场景事件
        _updateChangeSceneEvent(deltaTime);
        //提示ui的timer更新
        if (m_tipsTimer > 0)
        {
            // The countdown runs only after a show with a positive timer. A timer of 0 leaves the
            // box open until a button release or another close.
            m_tipsTimer -= deltaTime;
            if (m_tipsTimer <= 0)
            {
                m_tipsTimer = 0f;
                _closeTips();
            }
        }

        // The camera target is 1.9 units above the player, passed through revisePosWithCamera
        // before it is assigned.
        Camera.main.transform.position = m_mainGame.revisePosWithCamera(m_player.transform.position + new Vector3(0f,1.9f,0f));

        // Rebuilding here rather than inside the buff callback coalesces all buff changes of a
        // frame into one rebuild.
        if (m_needUpdateBuffUI)
        {
            m_needUpdateBuffUI = false;
            _resetBuffUI();
        }

        _updateNeedUIShow();

        _updatePlayerAttributeUILimit();

        _updatePlayerNeedValue();

        // One-time new-game guide. m_newGameGuide is set only for new games, and once the seconds
        // reach 5 the guide prefab is created and played and the system setting is turned off.
        if (m_newGameGuide && m_world.system.ui_newGameGuide && m_world.gameTime.second >= 5)
        {
            m_newGameGuide = false;
            m_mainGame.setNewGameGuideEnabled(false);
            GameGuideUI ggui = PrefabFactory.instance.create<GameGuideUI>(DataPathManager.resPrefabLoadPath + "UI/GameGuide");
            ggui.play();
        }

        // Each stat popup reference expires after MaxHandleStatObjTime seconds of frame time. Only
        // the reference and its counter are cleared here; the popup object itself is left in
        // place.
        if (ConstitutionUpObj != null)
        {
            HandleConstitutionObjTime += Time.deltaTime;
            if (HandleConstitutionObjTime > MaxHandleStatObjTime)
            {
                ConstitutionUpObj = null;
                HandleConstitutionObjTime = 0;
            }
        }
        if (WisdomUpObj != null)
        {
            HandleWisdomObjTime += Time.deltaTime;
            if (HandleWisdomObjTime > MaxHandleStatObjTime)
            {
                WisdomUpObj = null;
                HandleWisdomObjTime = 0;
            }
        }
        if (CharismaUpObj != null)
        {
            HandleCharismaObjTime += Time.deltaTime;
            if (HandleCharismaObjTime > MaxHandleStatObjTime)
            {
                CharismaUpObj = null;
                HandleCharismaObjTime = 0;
            }
        }

        // Reveal queue. When the interval has passed, the head tip is shown and removed and the
        // counter restarts, and the next tip is first moved GetSomeTipsSpaceHeight below it. All
        // tips are created at y 80, so with a height of 30 queued tips show at 80, 50, 20 and so
        // on, one per interval. With an empty queue the counter is held full, so the next tip
        // appears at once.
        if (PlayerGetSomeTipsList.Count > 0)
        {
            if (PlayerGetSomeTipsCountTime >= GetSomeTipsSpaceTime)
            {
                if (PlayerGetSomeTipsList.Count > 1)
                {
                    PlayerGetSomeTipsList[1].transform.localPosition = new Vector3(PlayerGetSomeTipsList[1].transform.localPosition.x, PlayerGetSomeTipsList[0].transform.localPosition.y - GetSomeTipsSpaceHeight, PlayerGetSomeTipsList[1].transform.localPosition.z);
                }
                PlayerGetSomeTipsList[0].SetActive(true);
                PlayerGetSomeTipsList.RemoveAt(0);
                PlayerGetSomeTipsCountTime = 0;
            }
            else
            {
                PlayerGetSomeTipsCountTime += Time.deltaTime;
            }
        }
        else
        {
            PlayerGetSomeTipsCountTime = GetSomeTipsSpaceTime;
        }

        _updateMapSkillUIShow();
    }

    protected override void _onPause()
    {
        //nothing to do...
    }

    protected override void _onResume()
    {
        //nothing to do...
    }

    protected override void _onQuit()
    {

    }

    /// <summary>
    /// Called when the player leaves a scene. It remembers the destination and starts the fade-in;
    /// the actual swap happens later in _onPlayerChangeSceneEnd.
    /// </summary>
    private void _onPlayerChangeSceneStart(Character player, GameScene gs)
    {
        m_nextGameScene = gs;
        openCurtain();
    }

    /// <summary>
    /// Called from the OnChanging state when its timer runs out. It switches to the stored scene,
    /// clears the reference and starts fading the curtain out.
    /// </summary>
    private void _onPlayerChangeSceneEnd()
    {
        m_sceneManager.changeScene(m_nextGameScene);
        m_nextGameScene = null;
        closeCurtain();
    }

    /// <summary>
    /// 从淡出到淡入
    /// </summary>
    public void openCurtain()
    {
        // Closes the pack, map, tips and skill panels, then sets the UI, action-controller and
        // scene-change locks that _onCurtainClosed removes. The scene-change lock also blocks the
        // M, S and B shortcuts in _onUpdate.
        gameUI.uiPack.close();
        gameUI.uiMap.close();
        _closeTips();
        gameUI.uiSkill.gameObject.SetActive(false);
        m_changeSceneState = ChangeSceneState.OpenCurtain;
        m_openCurtainTimer = curtainTime;
        m_actUIlocked = true;
        m_player.actController.locked = true;
        m_world.system.player_changeSceneLock = true;
    }

    /// <summary>
    /// 从淡入到淡出
    /// </summary>
    public void closeCurtain()
    {
        // If the scene change has a target action, the player is placed at it immediately while
        // the curtain still hides the scene.
        m_changeSceneState = ChangeSceneState.CloseCurtain;
        m_closeCurtainTimer = curtainTime;
        if (m_player.chageSceneTargetAct != null)
        {
            m_player.immediatelyMoveTo(m_player.chageSceneTargetAct);
        }
    }

    private void _onCurtainOpened()
    {
        // Reached when the fade-in completes. Resetting the rate to 1 cancels any speed-up, and
        // the world clock is advanced by the configured travel time so the trip costs game time.
        m_changeSceneState = ChangeSceneState.OnChanging;
        m_changeSceneTimer = changeSceneTime;
        m_world.system.rate_gameTime = 1f;
        //切换场景
        m_sceneManager.changeScene(1);
        //跨越游戏时间，用于跨越场景在路上的花费的时间
        m_world.onGameTimeUpdate(m_world.system.changeSceneCostTime);
    }

    private void _onCurtainClosed()
    {
        // End of a transition. It returns the state to Null and removes the three locks set in
        // openCurtain.
        m_changeSceneState = ChangeSceneState.Null;
        m_player.actController.locked = false;
        m_actUIlocked = false;
        m_world.system.player_changeSceneLock = false;
    }

    /// <summary>
    /// 强制跳过故事直接跳转到目标场景中
    /// </summary>
    public void suddenChangeScene(GameScene gs)
    {
        // Skips the fade-in by making the curtain fully opaque and entering OnChanging with a zero
        // timer. The next update with no pause or event swaps to gs and then fades out normally.
        m_changeSceneState = ChangeSceneState.OnChanging;

        var c = gameUI.uiSceneCurtain.color;
        c.a = 1f;
        gameUI.uiSceneCurtain.color = c;
        m_changeSceneTimer = 0;
        m_world.system.rate_gameTime = 1f;
        m_nextGameScene = gs;
    }

    private void _onPlayerMoveStart()
    {
        //nothing to do...
    }

    private void _onPlayerMoveEnded()
    {
        //nothing to do...
    }

    private void _clearValueUpEffect()
    {
        // Destroys the stat and skill popups and gain tips found under the player's canvas.
        var mlist = m_player.canvas.GetComponentsInChildren<UI_PlayerMainStatUp>();
        foreach (var item in mlist)
        {
            Destroy(item.gameObject);
        }

        var sk = m_player.canvas.GetComponentsInChildren<UI_PlayerGetSomeTips>();
        foreach (var item in sk)
        {
            Destroy(item.gameObject);
        }
    }

    private void _updateMapSkillUIShow()
    {
        // Image state 1 marks a button as disabled, and the toggle handlers return early on it.
        // The map button is enabled only when the player's scene list has more than one entry, and
        // the skill button follows the skill manager's visibility. State is written only when it
        // actually changes.
        var state = gameUI.uiMapBtn.GetComponent<UI_ImageState>();
        if (m_player.subInfo.sceneList.Count > 1)
        {
            if (state.state == 1)
            {
                state.state = 0;
            }
        }
        else
        {
            if (state.state == 0)
            {
                state.state = 1;
            }
        }
        var state2 = gameUI.uiSkillBtn.GetComponent<UI_ImageState>();
        if (m_player.skillManager.visible)
        {
            if (state2.state == 1)
            {
                state2.state = 0;
            }
        }
        else
        {
            if (state2.state == 0)
            {
                state2.state = 1;
            }
        }
    }

    private void _updateNeedUIShow()
    {
        // The amusement, feeling and sexuality icons are shown only while their lock value is 1.
        // The hunger, sleep and clean icons are not toggled here.
        if (m_player.info.AmusementLock.value == 1)
        {
            if (!gameUI.uiNeedAmusement.isActiveAndEnabled)
            {
                gameUI.uiNeedAmusement.gameObject.SetActive(true);
            }
        }
        else
        {
            if (gameUI.uiNeedAmusement.isActiveAndEnabled)
            {
                gameUI.uiNeedAmusement.gameObject.SetActive(false);
            }
        }
        if (m_player.info.FeelingLock.value == 1)
        {
            if (!gameUI.uiNeedFeeling.isActiveAndEnabled)
            {
                gameUI.uiNeedFeeling.gameObject.SetActive(true);
            }
        }
        else
        {
            if (gameUI.uiNeedFeeling.isActiveAndEnabled)
            {
                gameUI.uiNeedFeeling.gameObject.SetActive(false);
            }
        }
        if (m_player.info.SexualityLock.value == 1)
        {
            if (!gameUI.uiNeedSex.isActiveAndEnabled)
            {
                gameUI.uiNeedSex.gameObject.SetActive(true);
            }
        }
        else
        {
            if (gameUI.uiNeedSex.isActiveAndEnabled)
            {
                gameUI.uiNeedSex.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>初始化时更新玩家状态的等级</summary>
    private void _updatePlayerNeedGrade()
    {
        gameUI.uiNeedHunger.onGradeUpdate((int)m_player.info.Hunger.grade);
        gameUI.uiNeedSleep.onGradeUpdate((int)m_player.info.Sleep.grade);
        gameUI.uiNeedClean.onGradeUpdate((int)m_player.info.Clean.grade);
        gameUI.uiNeedAmusement.onGradeUpdate((int)m_player.info.Amusement.grade);
        gameUI.uiNeedFeeling.onGradeUpdate((int)m_player.info.Feeling.grade);
        gameUI.uiNeedSex.onGradeUpdate((int)m_player.info.Sexuality.grade);
    }

    /// <summary>更新玩家的需求值显示</summary>
    private void _updatePlayerNeedValue()
    {
        // Ratios are pushed every frame from _onUpdate, while grades change only through the
        // callbacks below and the initial _updatePlayerNeedGrade.
        gameUI.uiNeedHunger.onValueUpdate((float)m_player.info.Hunger.ratio);
        gameUI.uiNeedSleep.onValueUpdate((float)m_player.info.Sleep.ratio);
        gameUI.uiNeedClean.onValueUpdate((float)m_player.info.Clean.ratio);
        gameUI.uiNeedAmusement.onValueUpdate((float)m_player.info.Amusement.ratio);
        gameUI.uiNeedFeeling.onValueUpdate((float)m_player.info.Feeling.ratio);
        gameUI.uiNeedSex.onValueUpdate((float)m_player.info.Sexuality.ratio);
    }

    /// <summary>玩家的饥饿属性变化时</summary>
    private void _onPlayerHungerChanged(double val, int grade)
    {
        gameUI.uiNeedHunger.onGradeUpdate(grade);
    }

    /// <summary>玩家的睡眠属性变化时</summary>
    private void _onPlayerSleepChanged(double val, int grade)
    {
        gameUI.uiNeedSleep.onGradeUpdate(grade);
    }

    /// <summary>玩家的清洁属性变化时</summary>
    private void _onPlayerCleanChanged(double val, int grade)
    {
        gameUI.uiNeedClean.onGradeUpdate(grade);
    }

    /// <summary>玩家的娱乐属性变化时</summary>
    private void _onPlayerAmusementChanged(double val, int grade)
    {
        gameUI.uiNeedAmusement.onGradeUpdate(grade);
    }

    /// <summary>玩家的心情属性变化时</summary>
    private void _onPlayerFeelingChanged(double val, int grade)
    {
        gameUI.uiNeedFeeling.onGradeUpdate(grade);
    }

    /// <summary>玩家的性欲属性变化时</summary>
    private void _onPlayerSexChanged(double val, int grade)
    {
        gameUI.uiNeedSex.onGradeUpdate(grade);
    }

    /// <summary>
    /// A non-positive change is ignored. Otherwise the gain goes into the live constitution popup
    /// through AddExp, and the popup is created with tint type 1 on the first gain. Repeated gains
    /// inside MaxHandleStatObjTime therefore add into one popup.
    /// </summary>
    private void _onPlayerConstitutionChanged(double add)
    {
        if (add <= 0) return;
        if (ConstitutionUpObj == null)
        {
            ConstitutionUpObj = _CreatePlayerStatUpObj(1);
        }
        UI_PlayerMainStatUp SetConstitutionUpFunction = ConstitutionUpObj.GetComponent<UI_PlayerMainStatUp>();
        SetConstitutionUpFunction.AddExp(add);
    }

    /// <summary>
    /// Same accumulation as constitution, using tint type 2 and its own popup reference and timer.
    /// </summary>
    private void _onPlayerWisdomChanged(double add)
    {
        if (add <= 0) return;
        if (WisdomUpObj == null)
        {
            WisdomUpObj = _CreatePlayerStatUpObj(2);
        }
        UI_PlayerMainStatUp SetWisdomUpFunction = WisdomUpObj.GetComponent<UI_PlayerMainStatUp>();
        SetWisdomUpFunction.AddExp(add);
    }
    
    /// <summary>
    /// Same accumulation as constitution, using tint type 3 and its own popup reference and timer.
    /// </summary>
    private void _onPlayerCharismaChanged(double add)
    {
        if (add <= 0) return;
        if (CharismaUpObj == null)
        {
            CharismaUpObj = _CreatePlayerStatUpObj(3);
        }
        UI_PlayerMainStatUp SetCharismaUpFunction = CharismaUpObj.GetComponent<UI_PlayerMainStatUp>();
        SetCharismaUpFunction.AddExp(add);
    }

    /// <summary>
    /// Type 1, 2 and 3 each pick a distinct tint at alpha 220/255; any other value keeps the
    /// prefab's color. The popup is parented to the player's canvas at an integer random offset, x
    /// from -50 to 49 and y from -200 to -151, since the int overload of Random.Range excludes its
    /// maximum.
    /// </summary>
    private GameObject _CreatePlayerStatUpObj(int Type)
    {
        GameObject Obj = Instantiate(StatUpObj);
        Image Img = Obj.GetComponent<Image>();
        switch (Type)
        {
            case 1:
                Img.color = new Color(229f / 255f, 71f / 255f, 0f / 255f, 220f / 255f);
                break;
            case 2:
                Img.color = new Color(31f / 255f, 102f / 255f, 219f / 255f, 220f / 255f);
                break;
            case 3:
                Img.color = new Color(210f / 255f, 68f / 255f, 206f / 255f, 220f / 255f);
                break;
        }

        Obj.transform.SetParent(m_player.canvas.transform, false);
        float x = UnityEngine.Random.Range(-50, 50);
        float y = UnityEngine.Random.Range(-200, -150);
        Obj.transform.localPosition = new Vector3(x, y);
        return Obj;
    }

    private void _onPlayerSkillLvUp(Skill sk, int oldLv, int newLv)
    {
        // Any experience popup for this skill is destroyed and forgotten, so the next experience
        // gain creates a fresh one. The level-up popup is placed at the canvas center.
        GameObject Obj = Instantiate(SkillLvUpObj);
        if (HandSkillObj.ContainsKey(sk.skillName))
        {
            Destroy(HandSkillObj[sk.skillName].gameObject);
            HandSkillObj.Remove(sk.skillName);
        }
        // The icon prefab is instantiated only to copy its sprite, and the temporary instance is
        // destroyed right after.
        SpriteRenderer SkillIcon = PrefabFactory.instance.create<SpriteRenderer>(DataPathManager.resPrefabLoadPath + "SkillIcon/" + sk.subData.icon);
        Image Img = Obj.transform.FindChild("Icon").GetComponent<Image>();
        Img.sprite = SkillIcon.sprite;
        Destroy(SkillIcon.gameObject);

        Obj.transform.SetParent(m_player.canvas.transform, false);
        Obj.transform.localPosition = new Vector3(0, 0);
    }

    private void _onPlayerSkillExpAdded(Skill sk, int add)
    {
        // A cached popup that Unity has already destroyed compares equal to null, so its entry is
        // removed and a new popup is created below. Otherwise the gain is added to the existing
        // popup.
        if (HandSkillObj.ContainsKey(sk.skillName))
        {
            if (HandSkillObj[sk.skillName] == null) HandSkillObj.Remove(sk.skillName);
        }
        if (!HandSkillObj.ContainsKey(sk.skillName))
        {
            HandSkillObj.Add(sk.skillName, Instantiate(SkillExpUpObj));
            SpriteRenderer SkillIcon = PrefabFactory.instance.create<SpriteRenderer>(DataPathManager.resPrefabLoadPath + "SkillIcon/" + sk.subData.icon);
            Image Img = HandSkillObj[sk.skillName].GetComponent<Image>();
            Img.sprite = SkillIcon.sprite;
            Destroy(SkillIcon.gameObject);

            HandSkillObj[sk.skillName].transform.SetParent(m_player.canvas.transform, false);
            // Integer random offset, x from -150 to 149 and y from -200 to -101.
            float x = UnityEngine.Random.Range(-150, 150);
            float y = UnityEngine.Random.Range(-200, -100);
            HandSkillObj[sk.skillName].transform.localPosition = new Vector3(x, y);
        }
        var SetSkillUpFunction = HandSkillObj[sk.skillName].GetComponent<UI_PlayerMainStatUp>();
        SetSkillUpFunction.AddExp(add);
    }

    /// <summary>
    /// Queues a hidden tip of type 2. The gain label is used only when addMoney is positive, and
    /// zero or negative uses the loss label. The amount shown is the absolute value, so -30 reads
    /// as 30 with the loss label.
    /// </summary>
    private void _onPlayerMoneyChanged(double addMoney)
    {
        GameObject Obj = Instantiate(PlayerGetSomeTips);
        Obj.SetActive(false);
        Obj.transform.SetParent(m_player.canvas.transform, false);
        float x = UnityEngine.Random.Range(-100, 100);
        float y = 80;
        Obj.transform.localPosition = new Vector3(x, y);
        UI_PlayerGetSomeTips tips = Obj.GetComponent<UI_PlayerGetSomeTips>();
        string Type = addMoney > 0 ? "获得金钱" : "失去金钱";
        string Content = Mathf.Abs((float)addMoney).ToString();
        tips.SetTips(2, Type, Content);

        PlayerGetSomeTipsList.Add(Obj);
    }

    /// <summary>
    /// Queues a hidden tip of type 0. A count of 0 falls back to the goods' own count, and the xN
    /// suffix is added only when the item data's StackNum is above 0. For example, a stackable item
    /// added with count 3 reads as its name followed by x3.
    /// </summary>
    private void _onPlayerPackAddItem(ItemGoods ig, int count)
    {
        GameObject Obj = Instantiate(PlayerGetSomeTips);
        Obj.SetActive(false);
        Obj.transform.SetParent(m_player.canvas.transform, false);
        float x = UnityEngine.Random.Range(-100, 100);
        float y = 80;
        Obj.transform.localPosition = new Vector3(x, y);
        UI_PlayerGetSomeTips tips = Obj.GetComponent<UI_PlayerGetSomeTips>();
        string Content = ig.itemName;
        if (ig.itemData.StackNum > 0) Content += "x" + (count == 0 ? ig.count : count);
        tips.SetTips(0, "获得道具", Content);

        PlayerGetSomeTipsList.Add(Obj);
    }

    /// <summary>
    /// Same as the add tip but with the loss label; a count of 0 again shows the goods' own count.
    /// </summary>
    private void _onPlayerPackRemoveItem(ItemGoods ig, int count)
    {
        GameObject Obj = Instantiate(PlayerGetSomeTips);
        Obj.SetActive(false);
        Obj.transform.SetParent(m_player.canvas.transform, false);
        float x = UnityEngine.Random.Range(-100, 100);
        float y = 80;
        Obj.transform.localPosition = new Vector3(x, y);
        UI_PlayerGetSomeTips tips = Obj.GetComponent<UI_PlayerGetSomeTips>();
        string Content = ig.itemName;
        if (ig.itemData.StackNum > 0) Content += "x" + (count == 0 ? ig.count : count);
        tips.SetTips(0, "失去道具", Content);

        PlayerGetSomeTipsList.Add(Obj);
    }

    /// <summary>
    /// The pack-full notice is forwarded to the player with the item's table entry.
    /// </summary>
    private void _onPlayerPackFull(TBL_Item it)
    {
        m_player.onPackFull(it);
    }

    /// <summary>
    /// When an event fires, the tips box and the pack, map and skill panels are closed.
    /// </summary>
    private void _onEventTrigger(EventData ed)
    {
        _closeTips();
        gameUI.uiPack.close();
        gameUI.uiMap.close();
        gameUI.uiSkill.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each description line becomes its own hidden tip of type 1, so several lines are revealed
    /// one per interval.
    /// </summary>
    private void _onEventResult(EventResult er, List<string> descs)
    {
        foreach (var item in descs)
        {
            GameObject Obj = Instantiate(PlayerGetSomeTips);
            Obj.SetActive(false);
            Obj.transform.SetParent(m_player.canvas.transform, false);
            float x = UnityEngine.Random.Range(-100, 100);
            float y = 80;
            Obj.transform.localPosition = new Vector3(x, y);
            UI_PlayerGetSomeTips tips = Obj.GetComponent<UI_PlayerGetSomeTips>();
            tips.SetTips(1, "事件修正", item);

            PlayerGetSomeTipsList.Add(Obj);
        }
    }

    private void FillBarFlash(Image Pic, float FlashValue)
    {
        Pic.color = new Color(Pic.color.r, Pic.color.g, Pic.color.b, Pic.color.a + FlashValue);
    }

    /// <summary>
    /// Every action start saves the game data.
    /// </summary>
    private void _onPlayerActionStart(Action act)
    {
        MainGame.instance.xml_saveGameData();
    }

    /// <summary>
    /// Every action end saves. It also resets the time rate to 1, except when the action's manager
    /// part is a Gateway, where the rate is left as it is.
    /// </summary>
    private void _onPlayerActionEnded(Action act, ActionController.InterruptType type)
    {
        MainGame.instance.xml_saveGameData();
        if (act.managerPart is Gateway)
        {
            return;
        }
        else
        {
            GameWorldManager.instance.system.rate_gameTime = 1f;
        }
    }

    /// <summary>
    /// Rebuilds the buff bar from scratch. Each existing button has its listeners released and is
    /// destroyed, and the open tip is closed if the held button is among them. A new button is then
    /// made for each buff in every class list for which Func.IsSomeValueInMask(Flag, 1) holds.
    /// </summary>
    private void _resetBuffUI()
    {
        var buffBtns = gameUI.uiBuffBtnGroup;
        for (int i = 0; i < buffBtns.childCount; i++)
        {
            var btn = buffBtns.GetChild(i).gameObject;
            if (m_uiCurrentBuffBtn != null && m_uiCurrentBuffBtn.gameObject == btn)
            {
                m_uiCurrentBuffBtn = null;
                gameUI.uiTips.gameObject.SetActive(false);
            }
            EventTriggerListener.Get(btn).release();
            Destroy(btn);
        }
        foreach (var list in m_player.buffController.buffClassDist.Values)
        {
            foreach (var item in list)
            {
                TBL_Buff bl = item.tblData;
                if (Func.IsSomeValueInMask(bl.Flag, 1))
                {
                    Button btn = Instantiate(uiObjBuffBtn);
                    btn.GetComponent<RectTransform>().SetParent(gameUI.uiBuffBtnGroup,false);
                    Text txtBuffName = btn.GetComponentInChildren<Text>();
                    btn.name = item.tblData.Name;
                    txtBuffName.fontSize = fontSize_buff;
                    txtBuffName.text = btn.name;
                    // btn and item are declared inside the loop body, so each lambda captures its
                    // own button and buff.
                    EventTriggerListener.Get(btn.gameObject).onUp += () =>
                    {
                        _onBuffButtonUp(btn.gameObject);
                    };
                    EventTriggerListener.Get(btn.gameObject).onDown += () =>
                    {
                        _onBuffButtonDown(item, btn);
                    };
                }
            }
        }
    }

    /// <summary>
    /// Advances the curtain state machine only while neither paused nor inside an event. Otherwise
    /// the transition freezes with the curtain at its current alpha and all timers unchanged.
    /// </summary>
    private void _updateChangeSceneEvent(float deltaTime)
    {
        //暂停的时候此函数不应该执行
        if (m_world.system.pause || m_world.eventManager.onEvent)
        {
            return;
        }

        switch (m_changeSceneState)
        {
            case ChangeSceneState.OpenCurtain:
                {
                    m_openCurtainTimer -= deltaTime;
                    Color c = gameUI.uiSceneCurtain.color;
                    if (m_openCurtainTimer <= 0f)
                    {
                        m_openCurtainTimer = 0f;
                        c.a = 1f;
                        gameUI.uiSceneCurtain.color = c;
                        _onCurtainOpened();
                    }
                    else
                    {
                        // Alpha follows Func.curve_fastSlow of the elapsed fraction. With
                        // curtainTime 0.3 and 0.15 s left, the input is 1 - 0.15/0.3 = 0.5.
                        c.a = Func.curve_fastSlow(1f - m_openCurtainTimer / curtainTime, 1f);
                        gameUI.uiSceneCurtain.color = c;
                    }
                }
                break;

            case ChangeSceneState.OnChanging:
                {
                    // Once this timer reaches 0, _onPlayerChangeSceneEnd swaps the scene and moves
                    // the state to CloseCurtain.
                    m_changeSceneTimer -= deltaTime;

                    if (m_changeSceneTimer <= 0f)
                    {
                        m_changeSceneTimer = 0f;
                        _onPlayerChangeSceneEnd();
                    }
                }
                break;

            case ChangeSceneState.CloseCurtain:
                {
                    m_closeCurtainTimer -= deltaTime;
                    Color c = gameUI.uiSceneCurtain.color;

                    if (m_closeCurtainTimer <= 0f)
                    {
                        m_closeCurtainTimer = 0f;
                        c.a = 0f;
                        gameUI.uiSceneCurtain.color = c;
                        _onCurtainClosed();
                    }
                    else
                    {
                        // The fade-out passes the remaining fraction to curve_slowFast, so its
                        // input goes from 1 toward 0 as the timer runs down.
                        c.a = Func.curve_slowFast(m_closeCurtainTimer / curtainTime, 1f);
                        gameUI.uiSceneCurtain.color = c;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Sets the stars and the progress bar for each of the three attributes. At max grade the bar
    /// shows full; otherwise it shows the ratio within the current grade.
    /// </summary>
    private void _updatePlayerAttributeUILimit()
    {
        var info = m_player.info.Constitution;

        _updatePlayerAttributeStarUI((int)info.grade, gameUI.uiConstitutionStar);
        gameUI.uiConstitution.value = (info.grade == info.maxGrade) ? 1 : (float)info.ratioInGrade;

        info = m_player.info.Wisdom;
        _updatePlayerAttributeStarUI((int)info.grade, gameUI.uiWisdomStar);
        gameUI.uiWisdom.value = (info.grade == info.maxGrade) ? 1 : (float)info.ratioInGrade;

        info = m_player.info.Charisma;
        _updatePlayerAttributeStarUI((int)info.grade, gameUI.uiCharismaStar);
        gameUI.uiCharisma.value = (info.grade == info.maxGrade) ? 1 : (float)info.ratioInGrade;
    }

    /// <summary>
    /// Shows lv - 1 stars, so grade 1 shows none and grade 4 shows three. The stars are rebuilt
    /// only when the count of child Images differs from that number, and then all of them are
    /// destroyed and recreated.
    /// </summary>
    private void _updatePlayerAttributeStarUI(int lv, GridLayoutGroup grid)
    {
        lv -= 1;

        var uis = grid.GetComponentsInChildren<Image>();
        if (uis.Length != lv)
        {
            foreach (var img in uis)
            {
                Destroy(img.gameObject);
            }
            for (int i = 0; i < lv; i++)
            {
                var img = PrefabFactory.instance.create<Image>(DataPathManager.resPrefabLoadPath + "UI/Star1");
                img.transform.SetParent(grid.transform, false);
            }
        }
    }
        

    private void _onPlayerBuffUpdate()
    {
        m_needUpdateBuffUI = true;
    }

    private void _beforeSceneChange()
    {

    }

    /// <summary>
    /// When the new scene has a gateway, the player is moved to the scene. The exception is the
    /// first change after loading a save, which keeps the loaded position and only sets
    /// m_isLoadPlayerData. The buff bar is then flagged for a rebuild.
    /// </summary>
    private void _onSceneChanged()
    {
        if (m_sceneManager.currentScene.gateway != null)
        {
            if (m_mainGame.isLoadSaveData && m_isLoadPlayerData == false)
            {
                m_isLoadPlayerData = true;
            }
            else
            {
                m_player.immediatelyMoveTo(m_sceneManager.currentScene);
            }
        }
        _onSceneChangedUpdate();
        _onPlayerBuffUpdate();
    }

    private void _onSceneChangedUpdate()
    {
        
    }

    /// <summary>
    /// Formats seconds as minute text, adding hours, seasons and years only once each is reached.
    /// Days are counted as seasons, four per year. For example, 3700 s gives 61.67 minutes, so 01
    /// minutes and 01 hours; with under 24 hours, no season or year part is added.
    /// </summary>
    private string _secondToDateText(float sec)
    {
        float fMinute = sec / 60f;
        int iMinute = ((int)fMinute) % 60;
        string str = (iMinute < 10 ? ("0" + iMinute) : iMinute.ToString()) + "分";
        if (fMinute >= 60)
        {
            float fHour = fMinute / 60f;
            iMinute = ((int)fHour) % 24;
            str = (iMinute < 10 ? ("0" + iMinute) : iMinute.ToString()) + "时 " + str;
            if (fHour >= 24)
            {
                float fDay = fHour / 24f;
                str = ((int)(fDay % 4)) + "季 " + str; ;
                if (fDay >= 4)
                {
                    str = ((int)(fDay / 4)) + "年 " + str;
                }
            }
        }
        return str;
    }

    /// <summary>
    /// Fills the adaptive box with one text entry per string and stores timer in m_tipsTimer, so a
    /// positive timer auto-closes the box in _onUpdate. The box is then placed beside the mouse.
    /// </summary>
    private void _showTips(string[] strs, float timer = 0)
    {
        gameUI.uiTips.gameObject.SetActive(true);
        gameUI.uiTips.GetComponent<Image>().color = tips_bkgColor;
        m_tipsTimer = timer;

        List<UITextData> datas = new List<UITextData>();
        for (int i = 0; i < strs.Length; i++)
        {
            UITextData data = new UITextData();
            data.text = strs[i];
            data.fontSize = tips_fontSize;
            data.color = tips_descColor;
            datas.Add(data);
        }
        if (datas.Count > 1)
        {
            datas[0].fontSize = tips_titleFontSize;
            datas[0].color = tips_titleColor;
        }

        m_uiAdaptiveTextBox.marginSpacing = tips_marginSpacing;
        m_uiAdaptiveTextBox.textSpacing = tips_textSpacing;
        m_uiAdaptiveTextBox.setWidth(tips_width);
        m_uiAdaptiveTextBox.setText(datas, tips_minHeight);

        //tips框的显示位置控制
        Vector3 size = gameUI.size;
        // The margins of 50 and 10 units are scaled by the ratio of the UI size to the screen
        // resolution.
        float ratio_width = size.x / Screen.currentResolution.width;
        float ratio_height = size.y / Screen.currentResolution.height;
        Vector2 tipsUISize = gameUI.uiTips.sizeDelta;
        Vector3 pos = Func.ScreenToUICanvasPoint(Input.mousePosition, gameUI.size);//鼠标位置转换到ui画布坐标
        pos.z = gameUI.uiTips.localPosition.z;
        float x = 50f * ratio_width;
        float y = 10f * ratio_height;
        // On the right half of the canvas the box goes to the left of the cursor, and on the left
        // half to its right, offset by the margin plus half its width. Vertically its center is
        // clamped so the box stays inside the canvas with margin y.
        pos.x += pos.x > size.x * 0.5f ? (-x - tipsUISize.x * 0.5f) : (x + tipsUISize.x * 0.5f);
        float max = size.y - tipsUISize.y * 0.5f - y;
        float min = y + tipsUISize.y * 0.5f;
        if (pos.y > max)
        {
            pos.y = max;
        }
        else if (pos.y < min)
        {
            pos.y = min;
        }
        // The clamping above measures from the canvas's bottom-left corner; subtracting half the
        // canvas size turns that into a position around the center.
        gameUI.uiTips.localPosition = pos - size * 0.5f;
    }

    private void _closeTips()
    {
        gameUI.uiTips.gameObject.SetActive(false);
    }


    public void onGoodsPackBtnClicked()
    {
        if (m_player.actController.currentAct != null)
        {
            int Type = m_player.actController.currentAct.data.ActionId;
            // While the current action's ActionId is in 1 to 7 but not 6, the button closes the
            // store UI found by the GameStore tag instead of toggling the pack.
            if (Type != 6 && Type >= 1 && Type <= 7)
            {
                GameObject.FindWithTag("GameStore").GetComponent<GameStoreUIBase>().onCloseBtnClicked();
                return;
            }
        }
        if (!gameUI.uiPack.isActiveAndEnabled)
        {
            gameUI.uiPack.open();
        }
        else
        {
            gameUI.uiPack.close();
        }
    }

    /// <summary>
    /// Opens the pack only if it is not already shown; the matching close below only acts when it
    /// is shown.
    /// </summary>
    public void openPlayerPack()
    {
        if (!gameUI.uiPack.isActiveAndEnabled)
        {
            gameUI.uiPack.open();
        }
    }

    public void closePlayerPack()
    {
        if (gameUI.uiPack.isActiveAndEnabled)
        {
            gameUI.uiPack.close();
        }
    }

    private void _setCurrentSpeedUpBtn(bool isTop)
    {
    }

    private void _onSpeedUpTopEnter()
    {
        _setCurrentSpeedUpBtn(true);
    }

    private void _onSpeedUpBottomEnter()
    {
        _setCurrentSpeedUpBtn(false);
    }

    public void onSpeedUpHourBtnDown()
    {
        // A press is ignored while paused, while speed-up is locked, or while a curtain fade timer
        // is nonzero.
        if (m_world.system.pause || m_world.system.speedUpLock)
        {
            return;
        }

        if (m_openCurtainTimer != 0 || m_closeCurtainTimer != 0)
        {
            return;
        }

        // The rate becomes the max speed-up, doubled when the current action's ClassId is 1000.
        // For example, a max of 60 gives 120.
        m_onSpeedUpHourDown = true;
        m_world.system.rate_gameTime = m_world.system.gameTimeMaxSpeedUp;
        if (m_player.actController.currentAct != null)
        {
            if (m_player.actController.currentAct.data.ClassId == 1000)
            {
                m_world.system.rate_gameTime *= 2f;
            }
        }
		
        gameUI.uiSpeedUpHourBtn.GetComponent<UI_Heartbeat>().start();
    }

    public void onSpeedUpHourBtnUp()
    {
		// The heartbeat stops on every release, but the rate returns to 1 only under the same
		// guards as the press.
		gameUI.uiSpeedUpHourBtn.GetComponent<UI_Heartbeat>().stop();

        if (m_world.system.pause || m_world.system.speedUpLock)
        {
            return;
        }

        if (m_openCurtainTimer != 0 || m_closeCurtainTimer != 0)
        {
            return;
        }

        m_onSpeedUpHourDown = false;
        m_world.system.rate_gameTime = 1f;
    }

    public void onSpeedUpMinuteBtnDown()
    {
        if (m_world.system.pause || m_world.system.speedUpLock)
        {
            return;
        }
        
        if (m_openCurtainTimer != 0 || m_closeCurtainTimer != 0)
        {
            return;
        }
		
        m_onSpeedUpMinuteDown = true;
        // Same as the hour press but starting from the min speed-up rate, with the same doubling
        // for ClassId 1000.
        m_world.system.rate_gameTime = m_world.system.gameTimeMinSpeedUp;
        if (m_player.actController.currentAct != null)
        {
            if (m_player.actController.currentAct.data.ClassId == 1000)
            {
                m_world.system.rate_gameTime *= 2f;
            }
        }
		
        gameUI.uiSpeedUpMinuteBtn.GetComponent<UI_Heartbeat>().start();
    }

    public void onSpeedUpMinuteBtnUp()
    {
		// Same as the hour release: the heartbeat always stops, and the rate resets only past the
		// guards.
		gameUI.uiSpeedUpMinuteBtn.GetComponent<UI_Heartbeat>().stop();
		
        if (m_world.system.pause || m_world.system.speedUpLock)
        {
            return;
        }
        
        if (m_openCurtainTimer != 0 || m_closeCurtainTimer != 0)
        {
            return;
        }

        m_onSpeedUpMinuteDown = false;
        m_world.system.rate_gameTime = 1f;
    }

    /// <summary>
    /// Toggles the settings panel according to its opened flag.
    /// </summary>
    public void onGameSettingBtnClicked()
    {
        if (m_mainGame.gameSetting.opened)
        {
            m_mainGame.gameSetting.close();
        }
        else
        {
            m_mainGame.gameSetting.open();
        }
    }

    private void _onBuffButtonDown(Buff buff, Button btn)
    {
        // Only one buff tip at a time. A press is ignored while another buff button is held. The
        // tip has no timer, so it stays until the matching release or a buff bar rebuild.
        if (m_uiCurrentBuffBtn != null)
        {
            return;
        }
        _showTips(new string[] { buff.tblData.Name, buff.tblData.Desc }, 0);
        m_uiCurrentBuffBtn = btn.gameObject;
    }

    private void _onBuffButtonUp(GameObject go)
    {
        // Only the release of the button that opened the tip closes it, so stray releases leave it
        // alone.
        if (m_uiCurrentBuffBtn == go)
        {
            m_uiCurrentBuffBtn = null;
            _closeTips();
        }
    }

    private void _onSkillButtonDown(Skill sk)
    {
        // Level 0 reads as none. Completion is currentExp / nextMaxExp truncated to a whole
        // percent, so 45 of 120 gives 37%.
        string lv = sk.level == 0 ? "无" : "★" + sk.level;
        _showTips(new string[] { sk.skillName, "<color=green>当前级别:" + lv + "   完成度:" + ((int)(((float)sk.currentExp / sk.nextMaxExp) * 100)) + "%</color>" + "\n" + sk.subData.desc }, 0);
    }

    private void _onSkillButtonUp()
    {
        _closeTips();
    }

    private void _onShowSkillUIBtnClicked()
    {
        // Ignored while the button is in disabled state 1. Closing also hides any open tip, and
        // opening refreshes the list and passes the skill tip press and release handlers.
        if (gameUI.uiSkillBtn.GetComponent<UI_ImageState>().state == 1)
        {
            return;
        }
        if (gameUI.uiSkill.isActiveAndEnabled)
        {
            _closeTips();
            gameUI.uiSkill.gameObject.SetActive(false);
        }
        else
        {
            gameUI.uiSkill.gameObject.SetActive(true);
            gameUI.uiSkill.onUIUpdate(_onSkillButtonDown, _onSkillButtonUp);
        }
    }

    private void _onShowMapUIBtnClicked()
    {
        // Ignored while the button is in disabled state 1; otherwise the map toggles open or
        // closed.
        if(gameUI.uiMapBtn.GetComponent<UI_ImageState>().state == 1)
        {
            return;
        }
        if (!gameUI.uiMap.isActiveAndEnabled)
        {
            gameUI.uiMap.open();
        }
        else
        {
            gameUI.uiMap.close();
        }
    }

    private void _onUITipsBtnUp()
    {
        _closeTips();
    }

    private void _onHPBtnDown()
    {
        string hpDesc = "生存指标,如果降低到0则会死亡,睡眠,食物,清洁,温度,都会对生存指标进行影响";
        _showTips(new string[] { hpDesc }, 0);
    }

    private void _onSPBtnDown()
    {
        string spDesc = "精神指标,越低则精神状况和幸福感受就越低,娱乐,心情,等其他,都会对精神指标进行影响";
        _showTips(new string[] { spDesc }, 0);
    }

    private void _onConstitutionBtnDown()
    {
        // Fixed title and description with no timer; the release handler closes the box.
        _showTips(new string[] { "体质值", "身体素质,运动技能,一切对于运动能力的总体衡量标准\n\n<color=red>相同的体质值在不同的年龄下的评定星级是不同的</color>" }, 0);
    }
    private void _onWisdomBtnDown()
    {
        _showTips(new string[] { "智慧值", "运算能力,谋略能力等,一切对于脑力行为的总体衡量标准\n\n<color=red>相同的智慧值在不同的年龄下的评定星级是不同的</color>" }, 0);
    }
    private void _onCharismaBtnDown()
    {
        _showTips(new string[] { "魅力值", "外貌,交流能力,一切对于社交行为的总体衡量标准\n\n<color=red>相同的魅力值在不同的年龄下的评定星级是不同的</color>" }, 0);
    }
    private void _onHungerBtnDown()
    {
        // Builds the hunger tip from the current grade, 1 to 5. Each grade sets a state name and
        // flavour text, plus an efficiency line from that grade's entry in the 饱食效率系数 attribute
        // array. The line is red with the absolute value when negative, green when positive, and
        // left out when zero. Grade 1 also warns of 1 health lost per minute, and any other grade
        // leaves all three texts empty.
        string state = string.Empty;
        string desc = string.Empty;
        string info = string.Empty;
        AttributeValueArray st2 = m_player.getAttribute("饱食效率系数") as AttributeValueArray;
        switch ((int)m_player.info.Hunger.grade)
        {
            case 1:
                state = "非常饥饿";
                desc = "极度的饥饿把胃变成了怪兽,发出咕咕的嚎叫,仿佛要在绝望中将你吞噬";
                info = "\n<color=red>每分钟减少1点生命值</color>";
                // For example, a value of -20 prints in red as a 20% efficiency drop.
                double efc = st2.getValue(1).value;
                if (efc < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc) + "%</color>";
                }
                else if (efc > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc + "%</color>";
                }
                break;
            case 2:
                state = "饥饿";
                desc = "你的胃感到有些空虚,是不是该找些东西来填补一下";
                double efc2 = st2.getValue(2).value;
                if (efc2 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc2) + "%</color>";
                }
                else if (efc2 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc2 + "%</color>";
                }
                break;
            case 3:
                state = "正常";
                desc = "你的胃也有淡定的时候,心无旁骛,比如说现在…";
                double efc3 = st2.getValue(3).value;
                if (efc3 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc3) + "%</color>";
                }
                else if (efc3 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc3 + "%</color>";
                }
                break;
            case 4:
                state = "饱";
                desc = "啊呜,你的胃因为食物的到来而感到充实和满足";
                double efc4 = st2.getValue(4).value;
                if (efc4 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc4) + "%</color>";
                }
                else if (efc4 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc4 + "%</color>";
                }
                break;
            case 5:
                state = "非常饱";
                desc = "用大量食物犒劳了你的胃之后,嗯哼,是该拍拍肚子想些别的了";
                double efc5 = st2.getValue(5).value;
                if (efc5 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc5) + "%</color>";
                }
                else if (efc5 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc5 + "%</color>";
                }
                break;
        }
        // The lines are title, blank spacer, state, description and effects. Because there are
        // five, the title styling applies to the first.
        _showTips(new string[] { m_player.info.Hunger.titleName, string.Empty, "当前状态:" + state, desc, info }, 0);
    }

    private void _onSleepBtnDown()
    {
        // Same layout as the hunger tip, using the sleep grade and the 睡眠效率系数 array; grade 1 warns
        // of health loss.
        string state = string.Empty;
        string desc = string.Empty;
        string info = string.Empty;
        AttributeValueArray st2 = m_player.getAttribute("睡眠效率系数") as AttributeValueArray;
        switch ((int)m_player.info.Sleep.grade)
        {
            case 1:
                state = "非常瞌睡";
                desc = "累得麻木了,像行尸走肉,就算是睁着眼,大概也能够睡得着";
                info = "\n<color=red>每分钟减少1点生命值</color>";
                double efc = st2.getValue(1).value;
                if (efc < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc) + "%</color>";
                }
                else if (efc > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc + "%</color>";
                }
                break;
            case 2:
                state = "瞌睡";
                desc = "你有些疲惫,但未必能无忧无虑地蒙头大睡,如果可以再撑一会儿,你会选择醒着吗";
                double efc2 = st2.getValue(2).value;
                if (efc2 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc2) + "%</color>";
                }
                else if (efc2 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc2 + "%</color>";
                }
                break;
            case 3:
                state = "正常";
                desc = "不累也不困,似乎还有大把的事情可干";
                double efc3 = st2.getValue(3).value;
                if (efc3 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc3) + "%</color>";
                }
                else if (efc3 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc3 + "%</color>";
                }
                break;
            case 4:
                state = "良好";
                desc = "休息得还不错,该是开始精神抖擞地干点什么了";
                double efc4 = st2.getValue(4).value;
                if (efc4 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc4) + "%</color>";
                }
                else if (efc4 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc4 + "%</color>";
                }
                break;
            case 5:
                state = "精力十足";
                desc = "得到了深度的放松和休息,整个人充满了活力,觉得一切皆有可能";
                double efc5 = st2.getValue(5).value;
                if (efc5 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc5) + "%</color>";
                }
                else if (efc5 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc5 + "%</color>";
                }
                break;
        }
        _showTips(new string[] { m_player.info.Sleep.titleName, string.Empty, "当前状态:" + state, desc, info }, 0);
    }

    private void _onCleanBtnDown()
    {
        // Same layout as the hunger tip, using the clean grade and the 清洁效率系数 array; grade 1 warns
        // of health loss.
        string state = string.Empty;
        string desc = string.Empty;
        string info = string.Empty;
        AttributeValueArray st2 = m_player.getAttribute("清洁效率系数") as AttributeValueArray;
        switch ((int)m_player.info.Clean.grade)
        {
            case 1:
                state = "非常肮脏";
                desc = "身上的泥垢足够搓出大炮了,所到之处,都飘过一股让多数人不愉快的气息";
                info = "\n<color=red>每分钟减少1点生命值</color>";
                double efc = st2.getValue(1).value;
                if (efc < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc) + "%</color>";
                }
                else if (efc > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc + "%</color>";
                }
                break;
            case 2:
                state = "肮脏";
                desc = "淡淡的汗馊味道从你的背后冉冉升起,大概是在身体上酝酿了一段时间,带点酸咸";
                double efc2 = st2.getValue(2).value;
                if (efc2 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc2) + "%</color>";
                }
                else if (efc2 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc2 + "%</color>";
                }
                break;
            case 3:
                state = "正常";
                desc = "卫生状况不错,和别人握个应该手没问题";
                double efc3 = st2.getValue(3).value;
                if (efc3 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc3) + "%</color>";
                }
                else if (efc3 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc3 + "%</color>";
                }
                break;
            case 4:
                state = "干净";
                desc = "你把自己打理得很清新整洁,别人应该不会介意离你更近些";
                double efc4 = st2.getValue(4).value;
                if (efc4 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc4) + "%</color>";
                }
                else if (efc4 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc4 + "%</color>";
                }
                break;
            case 5:
                state = "洁白如玉";
                desc = "你现在就像新生婴儿一样干净,你的秘诀是什么";
                double efc5 = st2.getValue(5).value;
                if (efc5 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc5) + "%</color>";
                }
                else if (efc5 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc5 + "%</color>";
                }
                break;
        }
        _showTips(new string[] { m_player.info.Clean.titleName, string.Empty, "当前状态:" + state, desc, info }, 0);
    }

    private void _onAmusementBtnDown()
    {
        // Same layout as the hunger tip, using the amusement grade and the 娱乐效率系数 array; grade 1
        // warns of 1 spirit point lost per minute.
        string state = string.Empty;
        string desc = string.Empty;
        string info = string.Empty;
        AttributeValueArray st2 = m_player.getAttribute("娱乐效率系数") as AttributeValueArray;
        switch ((int)m_player.info.Amusement.grade)
        {
            case 1:
                state = "非常无聊";
                desc = "有人说,娱乐也是一件正事,就算再忙,没有娱乐的生活只会越忙越傻,你信吗";
                info = "\n<color=red>每分钟减少1点精神值</color>";
                double efc = st2.getValue(1).value;
                if (efc < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc) + "%</color>";
                }
                else if (efc > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc + "%</color>";
                }
                break;
            case 2:
                state = "无聊";
                desc = "生活多美好,就是缺了一点啥,请回忆一下,你大概有多久没娱乐过了";
                double efc2 = st2.getValue(2).value;
                if (efc2 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc2) + "%</color>";
                }
                else if (efc2 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc2 + "%</color>";
                }
                break;
            case 3:
                state = "正常";
                desc = "此刻,需要的娱乐并不多,当选择权在自己手里时,没有压力";
                double efc3 = st2.getValue(3).value;
                if (efc3 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc3) + "%</color>";
                }
                else if (efc3 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc3 + "%</color>";
                }
                break;
            case 4:
                state = "尽兴";
                desc = "至少已经尽兴地娱乐过了,你对得起自己";
                double efc4 = st2.getValue(4).value;
                if (efc4 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc4) + "%</color>";
                }
                else if (efc4 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc4 + "%</color>";
                }
                break;
            case 5:
                state = "非常尽兴";
                desc = "在会玩的人眼里,任何行为都可能是一种娱乐";
                double efc5 = st2.getValue(5).value;
                if (efc5 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc5) + "%</color>";
                }
                else if (efc5 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc5 + "%</color>";
                }
                break;
        }
        _showTips(new string[] { m_player.info.Amusement.titleName, string.Empty, "当前状态:" + state, desc, info }, 0);
    }

    private void _onFeelingBtnDown()
    {
        // Same layout as the hunger tip, using the feeling grade and the 心情效率系数 array; grade 1
        // warns of spirit loss.
        string state = string.Empty;
        string desc = string.Empty;
        string info = string.Empty;
        AttributeValueArray st2 = m_player.getAttribute("心情效率系数") as AttributeValueArray;
        switch ((int)m_player.info.Feeling.grade)
        {
            case 1:
                state = "心情糟糕";
                desc = "消极的情绪控制了你的大脑,并给它灌了许多毒鸡汤,现在它有点绝望";
                info = "\n<color=red>每分钟减少1点精神值</color>";
                double efc = st2.getValue(1).value;
                if (efc < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc) + "%</color>";
                }
                else if (efc > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc + "%</color>";
                }
                break;
            case 2:
                state = "心情低落";
                desc = "有些事情就像苍蝇一样,盘旋在你的脑门上拉屎,虽然很小,但足够让你心烦";
                double efc2 = st2.getValue(2).value;
                if (efc2 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc2) + "%</color>";
                }
                else if (efc2 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc2 + "%</color>";
                }
                break;
            case 3:
                state = "正常";
                desc = "心情平静,没有起伏和波澜,也算不上壮阔";
                double efc3 = st2.getValue(3).value;
                if (efc3 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc3) + "%</color>";
                }
                else if (efc3 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc3 + "%</color>";
                }
                break;
            case 4:
                state = "开心";
                desc = "你为什么在偷笑,别藏着掖着,快说是什么好事";
                double efc4 = st2.getValue(4).value;
                if (efc4 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc4) + "%</color>";
                }
                else if (efc4 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc4 + "%</color>";
                }
                break;
            case 5:
                state = "非常开心";
                desc = "全身散发出阳光的味道,人在开心的时候...也就更容易觉得幸福";
                double efc5 = st2.getValue(5).value;
                if (efc5 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc5) + "%</color>";
                }
                else if (efc5 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc5 + "%</color>";
                }
                break;
        }
        _showTips(new string[] { m_player.info.Feeling.titleName, string.Empty, "当前状态:" + state, desc, info }, 0);
    }

    private void _onSexBtnDown()
    {
        // Same layout as the hunger tip, using the sexuality grade and the 性欲效率系数 array; grade 1
        // warns of spirit loss.
        string state = string.Empty;
        string desc = string.Empty;
        string info = string.Empty;
        AttributeValueArray st2 = m_player.getAttribute("性欲效率系数") as AttributeValueArray;
        switch ((int)m_player.info.Sexuality.grade)
        {
            case 1:
                state = "性 饥渴";
                desc = "饱受性欲的折磨,你还怎么做个幸福的人,不如神秘地处理一下吧";
                info = "\n<color=red>每分钟减少1点精神值</color>";
                double efc = st2.getValue(1).value;
                if (efc < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc) + "%</color>";
                }
                else if (efc > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc + "%</color>";
                }
                break;
            case 2:
                state = "性 需求";
                desc = "性的渴望若隐若现,容易让你胡思乱想";
                double efc2 = st2.getValue(2).value;
                if (efc2 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc2) + "%</color>";
                }
                else if (efc2 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc2 + "%</color>";
                }
                break;
            case 3:
                state = "正常";
                desc = "身体并不饥渴,但如果有一点撩拨,大概也不会拒绝";
                double efc3 = st2.getValue(3).value;
                if (efc3 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc3) + "%</color>";
                }
                else if (efc3 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc3 + "%</color>";
                }
                break;
            case 4:
                state = "满足";
                desc = "对性的无欲无求...大概也是种境界";
                double efc4 = st2.getValue(4).value;
                if (efc4 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc4) + "%</color>";
                }
                else if (efc4 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc4 + "%</color>";
                }
                break;
            case 5:
                state = "非常满足";
                desc = "身体已经嗨过,有种在云端翱翔的感觉,够你回味的了";
                double efc5 = st2.getValue(5).value;
                if (efc5 < 0)
                {
                    info += "\n<color=red>行为效率降低" + Mathf.Abs((float)efc5) + "%</color>";
                }
                else if (efc5 > 0)
                {
                    info += "\n<color=green>行为效率提升" + efc5 + "%</color>";
                }
                break;
        }
        _showTips(new string[] { m_player.info.Sexuality.titleName, string.Empty, "当前状态:" + state, desc, info }, 0);
    }


    public void onSaveButtonClicked()
    {
        // Delegates to MainGame.exit and then logs a message.
        m_mainGame.exit();
        Debug.Log("Save GameData Ok.");
    }

    public void onCommand(string text)
    {
        // The text is split on spaces with empty parts dropped, and the field is always cleared.
        // Blank input stops here; otherwise the first word picks the command. Numeric arguments go
        // through Convert.ToInt32 or the Parse methods, so a non-numeric argument throws a format
        // exception.
        string[] args = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (args == null || args.Length == 0) { gameUI.uiCommand.text = string.Empty; return; }
        gameUI.uiCommand.text = string.Empty;
        string command = args[0];
        switch (command)
        {
            case "buff":
                if (args.Length > 1)
                {
                    // buff -c N removes every buff of class N. buff id [count] adds count of the
                    // buff, default 1, and a negative id removes instead, so buff -5 2 removes 2
                    // of buff 5.
                    if (args[1] == "-c" && args.Length >= 3)
                    {
                        int classId = Convert.ToInt32(args[2]);
                        _removeBuffClass(classId);
                    }
                    else
                    {
                        int count = args.Length >= 3 ? Convert.ToInt32(args[2]) : 1;
                        _addBuff(Convert.ToInt32(args[1]), count);
                    }
                }
                break;
            case "event":
                if (args.Length > 1)
                {
                    // Pushes the named event to the event manager with the flag set to true.
                    m_world.eventManager.pushEvent(args[1],true);
                }
                break;
            case "say":
                if (args.Length > 1)
                {
                    // say text makes the player speak one word. say npcId text makes that NPC
                    // speak, and does nothing when no NPC has that id. Only one word is spoken
                    // because of the space split.
                    if (args.Length == 2)
                    {
                        string msg = args[1];
                        m_player.say(msg, 9999);
                    }
                    else if (args.Length == 3)
                    {
                        string msg = args[2];
                        int npcId = Convert.ToInt32(args[1]);
                        Npc npc = m_world.characterManager.findNpc(npcId);
                        if (npc != null)
                        {
                            npc.say(msg, 9999);
                        }
                    }
                }
                break;
            case "tips":
                if (args.Length > 1)
                {
                    string msg = args[1];
                    // The remaining words are rejoined with single spaces and shown for 2 seconds
                    // under a fixed title.
                    for (int i = 2; i < args.Length; i++)
                    {
                        msg += " " + args[i];
                    }
                    _showTips(new string[] { "测试TIPS", msg }, 2);
                }
                break;
            case "think":
                if (args.Length > 1)
                {
                    // think with a word starts a player thought; bare think ends it.
                    m_player.think(args[1], 0f);
                }
                else
                {
                    m_player.thinkEnd();
                }
                break;
            case "speed": //设置基准速度
                if (args.Length > 1)
                {
                    // Writes the integer directly as the game time rate.
                    m_world.system.rate_gameTime = Convert.ToInt32(args[1]);
                }
                break;
            case "age":
                if (args.Length > 1)
                {
                    // The age and clock commands below write the integer straight into the field.
                    m_player.info.Age.value = Convert.ToInt32(args[1]);
                }
                break;
            case "year":
                if (args.Length > 1)
                {
                    m_world.gameTime.year = Convert.ToInt32(args[1]);
                }
                break;
            case "season":
                if (args.Length > 1)
                {
                    m_world.gameTime.season = Convert.ToInt32(args[1]);
                }
                break;
            case "day":
                if (args.Length > 1)
                {
                    m_world.gameTime.day = Convert.ToInt32(args[1]);
                }
                break;
            case "hour":
                if (args.Length > 1)
                {
                    m_world.gameTime.hour = Convert.ToInt32(args[1]);
                }
                break;
            case "minute":
                if (args.Length > 1)
                {
                    m_world.gameTime.minute = Convert.ToInt32(args[1]);
                }
                break;
            case "exit":
                m_mainGame.exit();
                break;
            case "scene":
                if (args.Length > 1)
                {
                    // Moves the player through GameMap to the scene id given.
                    GameMap.instance.move(Convert.ToInt32(args[1]));
                }
                break;
            case "item":
                if (args.Length > 1)
                {
                    // item - id destroys that item and item ~ id discards the matching pack goods
                    // if any exist; any other three-word form does nothing. Other lengths create
                    // item args[1].
                    if (args.Length == 3)
                    {
                        if (args[1] == "-")
                        {
                            m_world.player.destroyItem(Convert.ToInt32(args[2]));
                        }
                        else if (args[1] == "~")
                        {
                            ItemGoods ig = m_world.player.goodsPack.findItemGoods(Convert.ToInt32(args[2]));
                            if (ig != null)
                            {
                                m_world.player.discardItem(ig, null);
                            }
                        }
                    }
                    else
                    {
                        m_world.player.createItem(Convert.ToInt32(args[1]));
                    }
                }
                break;
            case "money":
                if (args.Length > 1)
                {
                    // Sets the player's money to the integer given.
                    m_player.money = Convert.ToInt32(args[1]);
                }
                break;
            case "died":
                {
                    // died ends the game with a death cause, using the first word after the
                    // command or a default text.
                    string msg = "非命";
                    if (args.Length >= 2)
                    {
                        msg = args[1];
                    }
                    m_mainGame.endGameDead(msg);
                }
                break;
            default:
                // Unknown words are looked up as logic object keys. An AttributeValueArray takes
                // key index value and sets that entry. An AttributeLevel takes key exp and adds
                // experience. An AttributeObject takes key value and sets its value. The checks
                // run in that order, and the first type that matches handles the object.
                if (args.Length > 1)
                {
                    string logicKey = args[0];
                    var logicDist = GameLogic.LogicManager.instance.logicObjectDist;
                    if (logicDist.ContainsKey(logicKey))
                    {
                        var lgcobj = logicDist[logicKey];
                        if (lgcobj is AttributeValueArray)
                        {
                            if (args.Length == 3)
                            {
                                ((AttributeValueArray)lgcobj).setValue(int.Parse(args[1]), int.Parse(args[2]));
                            }
                        }
                        else if (lgcobj is AttributeLevel)
                        {
                            ((AttributeLevel)lgcobj).addExp(int.Parse(args[1]));
                        }
                        else if (lgcobj is AttributeObject)
                        {
                            ((AttributeObject)lgcobj).value = double.Parse(args[1]);
                        }
                    }
                }
                break;
        }
    }

    private void _addBuff(int buffId, int count)
    {
        // A negative id removes buff -buffId. The count is passed as given when it is above 1 or
        // negative, and 1 otherwise, so counts of 0 and 1 both remove one.
        if (buffId < 0)
        {
            //相当于是移除buff
            m_player.removeBuff(-buffId, 999999, count > 1 || count < 0 ? count : 1);
        }
        else
        {
            m_player.addBuff(buffId, count);
        }
    }

    private void _removeBuffClass(int classId)
    {
        // Removes all buffs of the class, passing the same large constant as the single-buff
        // removal and -1 as the count.
        m_player.removeBuffsWithClass(classId, 999999, -1);
    }

    private void _updateCharacterAttributeUI()
    {
        // Season 0 to 3 maps to the spring, summer, autumn and winter labels in English or
        // Chinese; any other value leaves the label unchanged. Hour and minute are zero-padded, so
        // 7 and 5 show as 07:05, and the day/night widget gets the raw hour.
        gameUI.uiAge.text = m_player.info.Age.valueString + "岁";
        switch (m_world.gameTime.season)
        {
            case 0: gameUI.uiSeason.text = (MainGame.instance.language == MainGame.Language.English ? "Spr" : "春"); break;
            case 1: gameUI.uiSeason.text = (MainGame.instance.language == MainGame.Language.English ? "Sum" : "夏"); break;
            case 2: gameUI.uiSeason.text = (MainGame.instance.language == MainGame.Language.English ? "Aut" : "秋"); break;
            case 3: gameUI.uiSeason.text = (MainGame.instance.language == MainGame.Language.English ? "Win" : "冬"); break;
        }
        string hour = m_world.gameTime.hour < 10 ? ("0" + m_world.gameTime.hour) : m_world.gameTime.hour.ToString();
        string minute = m_world.gameTime.minute < 10 ? ("0" + m_world.gameTime.minute) : m_world.gameTime.minute.ToString();
        gameUI.uiTime.text = hour + ":" + minute;
        gameUI.uiDayNight.hour = m_world.gameTime.hour;
    }

    /// <summary>
    /// Unity calls this when the application quits, and the game data is saved at that point.
    /// </summary>
    void OnApplicationQuit()
    {
        m_mainGame.xml_saveGameData();
    }

}
