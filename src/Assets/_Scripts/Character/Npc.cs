/*
 * Runs an NPC through a daily schedule of TBL_AutoMotion rows whose NpcId matches its cId, sorted
 * by start time of day. Game time counts m_nextMotionTimer down; when it runs out, the next row
 * becomes current if its player condition holds, and a re-evaluation request is raised. The
 * request is handled two game-time ticks later by _onMotionChanged, which uses m_motionState to
 * decide whether to show the NPC in the current scene, walk it to a booked place for a fixed or
 * random action, or send it to the scene gateway. Action-end, booking and scene events feed back
 * through the same state. A separate per-frame path makes the NPC say reaction lines near the
 * player, filtered by MBTI masks, and save/load stores the NpcData plus the talk flag.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using System.Xml.Serialization;
using UnityEngine;

public class Npc : Character
{
    /// <summary>
    /// Lower bound, in game seconds, for the random-action timer built in _buildRandomActTimer.
    /// </summary>
    const int minRandomActTime = 800;
    /// <summary>
    /// Idle goes with a hidden gameObject in every transition shown here; the other states mean the
    /// NPC is visible and either doing a scheduled action, doing a random one, or walking to the
    /// gateway.
    /// </summary>
    public enum MotionState
    {
        Idle,
        CertainAction,
        RandomAction,
        LeaveScene
    }

    /// <summary>
    /// Copied from the private state on each game-time tick; this class never reads them back, so
    /// writing them changes nothing here.
    /// </summary>
    public int currentMotion;
    public MotionState motionState;
    public NpcData info;

    /// <summary>
    /// Snapshot of info taken in init and put back by _onResetInfo.
    /// </summary>
    NpcData m_defaultInfo;
    MotionState m_motionState;
    NpcActionController m_actController;
    /// <summary>
    /// Action to start when the NPC reaches the place it booked; onEnterGoods runs it on arrival.
    /// </summary>
    Action m_targetAction;
    /// <summary>
    /// Counts down in game seconds; 0 means no random action is being timed, and reaching 0 raises
    /// a re-evaluation request.
    /// </summary>
    float m_randomActTimer;
    /// <summary>
    /// Schedule rows for this NPC, ascending by StartHour*60+StartMinute after onGameStart.
    /// </summary>
    List<TBL_AutoMotion> m_motionList = new List<TBL_AutoMotion>();

    int m_currentMotionIdx;
    int m_nextMotionIdx;
    /// <summary>
    /// Game seconds left until the row at m_nextMotionIdx starts.
    /// </summary>
    float m_nextMotionTimer;

    /// <summary>
    /// Request to re-pick the NPC's action; _onGameTimeUpdate serves it through
    /// m_needUpdateMotionFlag.
    /// </summary>
    bool m_needUpdateMotion;
    /// <summary>
    /// Counts ticks while a request is pending and is not cleared when another path serves the
    /// request, so a leftover count can make the next request fire after one tick instead of two.
    /// </summary>
    int m_needUpdateMotionFlag;
    /// <summary>
    /// One flag per reaction slot (ConId1..4/ReAction1..4); a slot speaks once and stays used until
    /// _onResetInfo.
    /// </summary>
    bool[] m_reactFlag = new bool[4];          //0, 1, 2, 3
    /// <summary>
    /// True once the current row's SayWord line has been spoken; cleared when the schedule moves to
    /// a different row, and saved with the NPC.
    /// </summary>
    bool m_currentMotionTalkFlag;
    /// <summary>
    /// Set at the end of onGameStart; until then _onSceneChanged does nothing.
    /// </summary>
    bool m_initialized;

    public override ActionController actController { get { return m_actController; } }
    /// <summary>
    /// GoodsUse is allowed only on goods whose special place belongs to this NPC's cId; GoodsGive
    /// and GoodsInstall are refused when the place is manned but has no user; all other actions are
    /// allowed.
    /// </summary>
    public override bool canAct(Action act)
    {
        if (act.data.ActionId == (int)Action_ID.GoodsUse)
        {
            if ((act.ownerPart as Goods).speciaPlace.userId != cId)
                return false;
        }
        else if (act.data.ActionId == (int)Action_ID.GoodsGive ||
                act.data.ActionId == (int)Action_ID.GoodsInstall)
        {
            Goods tgt = act.ownerPart as Goods;
            if (!tgt.speciaPlace.unmanned && tgt.speciaPlace.userPlace.user == null)
                return false;
            else
                return true;
        }

        return true;
    }

    /// <summary>
    /// Gives the scene of the current schedule row, which may differ from the scene the NPC is
    /// shown in; null when the NPC has no rows.
    /// </summary>
    public override GameScene locatedScene
    {
        get
        {
            if (m_motionList.Count == 0)
                return null;

            return GameWorldManager.instance.sceneManager.findScene(m_motionList[m_currentMotionIdx].SceneId);
        }
    }

    public override object tempData
    {
        get
        {
            return info;
        }
        set
        {
            info = value as NpcData;
        }
    }
   
    public override int homeId
    {
        get
        {
            return info.homeId;
        }
    }

    
    public override int schoolId
    {
        get
        {
            return info.schoolId;
        }
    }

    public override int companyId
    {
        get
        {
            return info.companyId;
        }
    }

    /// <summary>
    /// The controller must exist before base.init runs; the huge timer (1e8 game seconds) keeps
    /// _onGameTimeUpdate from advancing the schedule before onGameStart computes the real
    /// countdown.
    /// </summary>
    public override void init()
    {
        m_defaultInfo = info;
        m_actController = new NpcActionController(this);

        base.init();

        //等游戏初始化完成后，所有All检查才通过。
        m_nextMotionTimer = 100000000f;
    }

    public override void onGameStart(bool isNewGame)
    {
        base.onGameStart(isNewGame);

        // Rebuilt on each game start so a reset or reload picks up the table afresh.
        m_motionList.Clear();
        var autoMotionDict = TableDataManager<TBL_AutoMotion>.instance.getTbls();
        foreach (var aim in autoMotionDict.Values)
        {
            if (aim.NpcId == cId)
                m_motionList.Add(aim);
        }

        // List.Sort is not stable, so rows with the same start time may end up in any order.
        m_motionList.Sort(new MotionSortComparer());

        GameWorldManager gw = GameWorldManager.instance;
        int gameHour = gw.gameTime.hour;
        int gameMinute = gw.gameTime.minute;

        m_nextMotionIdx = 0;
        m_currentMotionIdx = 0;

        // With a single row both indices stay 0.
        if (m_motionList.Count > 1 && m_motionList.Count > 0)
        {
            // Finds the row whose window (its start up to the next row's start, the last wrapping
            // to the first) holds the current time; e.g. rows at 06:00, 12:00, 18:00 at 13:30 give
            // current 1, next 2. If none matches, the loop ends with current on the last row and
            // next on 0.
            for (int autoMotionNum = 0; autoMotionNum < m_motionList.Count; ++autoMotionNum)
            {
                m_currentMotionIdx = autoMotionNum;
                m_nextMotionIdx = autoMotionNum + 1;
                if (m_nextMotionIdx >= m_motionList.Count)
                    m_nextMotionIdx = 0;

                if (gw.inTimeRange(m_motionList[m_currentMotionIdx].StartHour, m_motionList[m_currentMotionIdx].StartMinute,
                                        m_motionList[m_nextMotionIdx].StartHour, m_motionList[m_nextMotionIdx].StartMinute))
                    break;
            }
            // Walks back from that row, wrapping below zero, to the nearest row whose condition
            // holds; e.g. with 3 rows and current 0, step 1 gives -1+3 = 2. If no row passes,
            // current keeps the first loop's result, and next is never changed here.
            for (int autoMotionNum = 0; autoMotionNum < m_motionList.Count; ++autoMotionNum)
            {
                int releaseMotionIdx = m_currentMotionIdx - autoMotionNum;
                releaseMotionIdx = releaseMotionIdx < 0 ? releaseMotionIdx + m_motionList.Count : releaseMotionIdx;
                if (gw.player.CheckCondition(m_motionList[releaseMotionIdx].ConditionId))
                {
                    m_currentMotionIdx = releaseMotionIdx;
                    break;
                }
            }
        }

        // Starts hidden; _tryRestoreMotion shows the NPC only if the current row belongs to the
        // loaded scene.
        m_motionState = MotionState.Idle;
        gameObject.SetActive(false);

        if (m_motionList.Count > 0)
            m_nextMotionTimer = _getMotionTime(m_nextMotionIdx);

        if (!_tryRestoreMotion())
            gameObject.SetActive(false);

        m_initialized = true;
    }

    #region Update
    /// <summary>
    /// Per frame, tries the current row's reaction lines; game-time logic lives in
    /// _onGameTimeUpdate.
    /// </summary>
    protected override void _onUpdate(float deltaTime)
    {
        _updateReaction(m_motionList[m_currentMotionIdx]);
    }

    protected override void _onGameTimeUpdate(float gameDeltaTime)
    {
        motionState = m_motionState;
        currentMotion = m_currentMotionIdx;

        // A negative timer is the overshoot; it is passed as a positive amount so the next
        // countdown subtracts time already elapsed, e.g. timer 5 with delta 8 passes 3.
        m_nextMotionTimer -= gameDeltaTime;
        if (m_nextMotionTimer <= 0)
            _updateNextMotion(-m_nextMotionTimer);

        // An expired random action only raises a request; the new action is picked by
        // _onMotionChanged.
        if (m_randomActTimer > 0)
        {
            m_randomActTimer -= gameDeltaTime;
            if (m_randomActTimer <= 0)
            {
                m_randomActTimer = 0;
                m_needUpdateMotion = true;
            }
        }

        // The request must stay pending for two ticks before _onMotionChanged runs.
        if (m_needUpdateMotion)
            ++m_needUpdateMotionFlag;
        if (m_needUpdateMotionFlag >= 2)
        {
            m_needUpdateMotionFlag = 0;

            if (m_needUpdateMotion)
                _onMotionChanged(m_currentMotionIdx);
        }
    }

    /// <summary>
    /// The parameter is the overshoot past the row's start. With no rows only the one-day countdown
    /// is set; with one row a request is raised and the same row is re-checked a day later.
    /// </summary>
    void _updateNextMotion(float gameDeltaTime)
    {
        if (m_motionList.Count <= 1)
        {
            m_needUpdateMotion = m_motionList.Count == 1;
            m_nextMotionTimer = 86400f - gameDeltaTime;
            return;
        }

        // A row whose condition fails is skipped and the previous row stays current, but the next
        // index still advances.
        if (GameWorld.Player.CheckCondition(m_motionList[m_nextMotionIdx].ConditionId))
        {
            if (m_currentMotionIdx != m_nextMotionIdx)
                m_currentMotionTalkFlag = false;

            m_currentMotionIdx = m_nextMotionIdx;
            m_needUpdateMotion = true;
        }

        ++m_nextMotionIdx;
        if (m_nextMotionIdx >= m_motionList.Count)
            m_nextMotionIdx = 0;

        // _getMotionTime adds the overshoot and this line removes it again, so the countdown
        // equals the row's start minus the clock; only the -120 wrap test sees the shifted value.
        // E.g. clock 12:00, start 12:30, overshoot 60: 1800+60-60 = 1800.
        m_nextMotionTimer = _getMotionTime(m_nextMotionIdx, gameDeltaTime) - gameDeltaTime;
        // Catches up on rows that are already due after a large time jump; e.g. a start 100
        // seconds ago is not wrapped, gives -100, and is handled by this recursive call.
        if (m_nextMotionTimer <= 0)
            _updateNextMotion(-m_nextMotionTimer);
    }

    
    #endregion
    #region Motion
    /// <summary>
    /// Returns the NPC to its pre-start state; m_motionList is left as is and rebuilt by the next
    /// onGameStart, and m_initialized goes false so scene changes are ignored until then.
    /// </summary>
    protected override void _onResetInfo()
    {
        m_initialized = false;
        m_motionState = MotionState.Idle;
        gameObject.SetActive(false);
        m_randomActTimer = 0;
        m_currentMotionIdx = 0;
        m_nextMotionIdx = 0;
        m_nextMotionTimer = 0;
        m_targetAction = null;
        info = m_defaultInfo;
        m_reactFlag[0] = m_reactFlag[1] = m_reactFlag[2] = m_reactFlag[3] = false;
        m_needUpdateMotion = false;
        m_currentMotionTalkFlag = false;
    }

    /// <summary>
    /// A running action owned by a Gateway means the NPC is already leaving, so nothing is
    /// rebooked; any other action is stopped before walking to the current scene's gateway, whose
    /// action is looked up by GameScene.actIdFlag.
    /// </summary>
    void _leaveCurrentScene()
    {
        m_motionState = MotionState.LeaveScene;
        cancelBook();

        if (m_actController.currentAct != null)
        {
            if (m_actController.currentAct.ownerPart is Gateway)
                return;

            m_actController.stopAction(ActionController.InterruptType.ActEnd, true);
        }
        
        Goods gw = GameWorldManager.instance.sceneManager.currentScene.gateway;
        m_targetAction = gw.findAction(GameScene.actIdFlag);
        moveTo(gw.bookPlace(this, false), null);
    }

    /// <summary>
    /// Returns false only when no matching action exists. The same action already running is kept.
    /// An action on the same managing goods is switched in place without walking. Otherwise the NPC
    /// walks to a newly booked place and onEnterGoods starts the action on arrival.
    /// </summary>
    bool _tryToDoAction(TBL_AutoMotion am)
    {
        cancelBook();

        Action nextAct = _findEnabledActOfClass(am.DoActionClassId, am.DoActionGoodsClassId, am.DoActionGoodsIndex);
        if (nextAct == null)
            return false;

        if (m_actController.currentAct != null)
        {
            if (m_actController.currentAct == nextAct)
                return true;

            if (m_actController.currentAct.managerPart == nextAct.managerPart)
            {
                m_actController.stopAction(ActionController.InterruptType.ActEnd, false);
                actController.doAction(nextAct, true);
                return true;
            }

            m_actController.stopAction(ActionController.InterruptType.ActEnd, true);
        }

        m_targetAction = nextAct;
        
        moveTo(nextAct.managerPart.bookPlace(this, nextAct.data.ActionId == (int)Action_ID.GoodsUse ? true : false), null);
        return true;
    }

    /// <summary>
    /// Same flow as _tryToDoAction, but the action is picked at random and the random timer is
    /// started first; there is no same-action check, so an identical pick on the same goods
    /// restarts in place.
    /// </summary>
    bool _tryToDoRandomAction(TBL_AutoMotion am)
    {
        cancelBook();
        
        Action nextAct = _findRandomEnabledActOfClass(am);
        if (nextAct == null)
        {
            Debug.LogWarning("Not found random enabled Action./ NPC_ID:"+cId);
            return false;
        }
        _buildRandomActTimer(nextAct);

        if (m_actController.currentAct != null)
        {
            if (m_actController.currentAct.managerPart == nextAct.managerPart)
            {
                m_actController.stopAction(ActionController.InterruptType.ActEnd, false);
                actController.doAction(nextAct, true);
                return true;
            }
            m_actController.stopAction(ActionController.InterruptType.ActEnd, true);
        }

        m_targetAction = nextAct;
        moveTo(nextAct.managerPart.bookPlace(this, nextAct.data.ActionId == (int)Action_ID.GoodsUse ? true : false), null);
        return true;
    }

    /// <summary>
    /// Places the NPC at once instead of walking, for game start and for scene changes while Idle.
    /// A row with DoActionClassId -1 or another scene keeps the NPC hidden; class 0 means a random
    /// action. Returns true whenever the row belongs to the current scene, even if no action was
    /// found.
    /// </summary>
    bool _tryRestoreMotion()
    {
        if (m_motionList.Count == 0)
            return false;

        TBL_AutoMotion am = m_motionList[m_currentMotionIdx];

        GameWorldManager gw = GameWorldManager.instance;
        GameScene gs = gw.sceneManager.currentScene;

        if (am.SceneId == gs.sceneID && am.DoActionClassId != -1)
        {
            gameObject.SetActive(true);

            Action nextAct = null;
            if (am.DoActionClassId == 0)
            {
                m_motionState = MotionState.RandomAction;
                nextAct = _findRandomEnabledActOfClass(am);
                if (nextAct != null)
                    _buildRandomActTimer(nextAct);
            }
            else
            {
                m_motionState = MotionState.CertainAction;
                m_randomActTimer = 0;
                nextAct = _findEnabledActOfClass(am.DoActionClassId, am.DoActionGoodsClassId, am.DoActionGoodsIndex);

                // Falls back to a random action but keeps CertainAction, so a later re-evaluation
                // tries the fixed class again.
                if (nextAct == null)
                {
                    //자기 지정한 행동 ID를 찾지 못하여서 무작위 행동으로 전환.
                    nextAct = _findRandomEnabledActOfClass(am);
                    if (nextAct != null)
                        _buildRandomActTimer(nextAct);
                }
            }

            if (nextAct != null)
            {
                m_targetAction = nextAct;
                immediatelyMoveTo(nextAct.managerPart.bookPlace(this, nextAct.data.ActionId == (int)Action_ID.GoodsUse ? true : false), true, false);
                // Enters the goods at the booked place directly, since the NPC was moved there
                // without walking.
                targetPlace.goods.enter(this);
            }
            else
                immediatelyMoveTo(gs);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Class 0 picks a random action; any other class is tried first, with a random action when
    /// none is found.
    /// </summary>
    void _doAction(TBL_AutoMotion am)
    {
        if (am.DoActionClassId == 0)
        {
            m_motionState = MotionState.RandomAction;
            _tryToDoRandomAction(am);
        }
        else
        {
            m_motionState = MotionState.CertainAction;
            if (!_tryToDoAction(am))
                _tryToDoRandomAction(am);
        }
    }

    #endregion
    #region Event

    /// <summary>
    /// Only forced ends (Compel, GoodsUseUp) raise a re-evaluation; an action that ends normally
    /// leaves the NPC as it is until a timer or event changes it.
    /// </summary>
    protected override void _onActEnded(Action act, ActionController.InterruptType type)
    {
        switch (m_motionState)
        {
            case MotionState.Idle:
                break;

            case MotionState.CertainAction:
            case MotionState.RandomAction:
                if (type == ActionController.InterruptType.Compel ||
                    type == ActionController.InterruptType.GoodsUseUp)
                    m_needUpdateMotion = true;
                break;

            case MotionState.LeaveScene:
                break;
        }
    }

    /// <summary>
    /// Called on arrival at the booked goods. The row's line is spoken once per row, and only when
    /// the target action's class matches the row's class. SayWord is split on ';' with empty parts
    /// dropped, e.g. "a;b;c" gives 3 lines and one is picked at random.
    /// </summary>
    public override void onEnterGoods(Goods goods)
    {
        TBL_AutoMotion am = m_motionList[m_currentMotionIdx];
        if (!m_currentMotionTalkFlag)
        {
            if (m_targetAction.data.ClassId == am.DoActionClassId &&
                am.SayWord != string.Empty)
            {
                m_currentMotionTalkFlag = true;
                string[] says = am.SayWord.Split(new char[] { ';' },StringSplitOptions.RemoveEmptyEntries);
                say(says[Func.RandomNumberRange(0, says.Length - 1)],0);
            }
        }

        actController.doAction(m_targetAction, true);
    }

    public override void onLeaveGoods(Goods goods)
    {
    }

    /// <summary>
    /// Losing the booked place while acting re-picks an action at once instead of waiting for the
    /// two-tick delay.
    /// </summary>
    public override void onBookPlaceEmpty(Goods g)
    {
        switch (m_motionState)
        {
            case MotionState.Idle:
                break;

            case MotionState.CertainAction:
            case MotionState.RandomAction:
                _onMotionChanged(m_currentMotionIdx);
                break;

            case MotionState.LeaveScene:
                break;
        }
    }

    /// <summary>
    /// Same immediate re-pick as onBookPlaceEmpty when the booked place is taken.
    /// </summary>
    public override void onBookPlaceEngaged(Goods g)
    {
        switch (m_motionState)
        {
            case MotionState.Idle:
                break;

            case MotionState.CertainAction:
            case MotionState.RandomAction:
                _onMotionChanged(m_currentMotionIdx);
                break;

            case MotionState.LeaveScene:
                break;
        }
    }

    public override void onGoodsEngaged(Goods goods)
    {
    }

    /// <summary>
    /// Refreshes the base class's enabled-action map for the goods in use from canAct, then asks
    /// for the action to be re-picked, since the goods' actions changed.
    /// </summary>
    public override void onUsedGoodsActUpdate(Goods goods)
    {
        actEnabledDict_Goods.Clear();
        foreach (int actID in goods.actionDict.Keys)
            actEnabledDict_Goods[actID] = canAct(goods.actionDict[actID]);

        m_needUpdateMotion = true;
    }

    /// <summary>
    /// Clears the request and the random timer first, so a new random timer can be built by
    /// _doAction.
    /// </summary>
    void _onMotionChanged(int newMotionIndex)
    {
        m_needUpdateMotion = false;
        m_randomActTimer = 0;
        TBL_AutoMotion am = m_motionList[newMotionIndex];

        GameWorldManager gw = GameWorldManager.instance;
        GameScene gs = gw.sceneManager.currentScene;
        switch (m_motionState)
        {
            // Hidden NPC whose row belongs here: show it, put it into the scene, then start the
            // row's action.
            case MotionState.Idle:
                if (am.SceneId == gs.sceneID && am.DoActionClassId != -1)
                {
                    gameObject.SetActive(true);
                    immediatelyMoveTo(gs);
                    _doAction(am);
                }
                break;

            case MotionState.CertainAction:
            case MotionState.RandomAction:
                // DoActionClassId -1 or a row in another scene sends the NPC to the gateway;
                // otherwise it re-picks in place.
                if (am.SceneId != gs.sceneID || am.DoActionClassId == -1)
                {
                    _leaveCurrentScene();
                }
                else
                {
                    _doAction(am);
                }
                
                break;

            case MotionState.LeaveScene:
                // A NPC on its way out turns back only if the row belongs here again; otherwise it
                // keeps walking to the gateway.
                if (am.SceneId == gs.sceneID && am.DoActionClassId != -1)
                    _doAction(am);
                break;
        }
    }

    #endregion;
    #region Override event
    /// <summary>
    /// Uses the scene manager's current scene, not the parameter. An idle NPC may appear in the new
    /// scene; one that was acting or leaving is hidden and set Idle.
    /// </summary>
    protected override void _onSceneChanged(GameScene gs)
    {
        if (!m_initialized) return;

        m_randomActTimer = 0;

        switch (m_motionState)
        {
            case MotionState.Idle:
                _tryRestoreMotion();
                break;

            case MotionState.CertainAction:
            case MotionState.RandomAction:
            case MotionState.LeaveScene:
                m_motionState = MotionState.Idle;
                gameObject.SetActive(false);

                break;
        }
    }

    void _onRandomActionTimeOver()
    {
        TBL_AutoMotion am = m_motionList[m_currentMotionIdx];

        switch (m_motionState)
        {
            case MotionState.Idle:
                break;

            case MotionState.CertainAction:
                if (!_tryToDoAction(am))
                    _tryToDoRandomAction(am);
                break;

            case MotionState.RandomAction:
                _tryToDoRandomAction(am);
                break;

            case MotionState.LeaveScene:
                break;
        }
    }

    /// <summary>
    /// Stops the current action with a System interrupt before placing the NPC into the scene it
    /// entered.
    /// </summary>
    protected override void _onEnterScene(GameScene currentScene)
    {
        m_actController.stopAction(ActionController.InterruptType.System, true);
        immediatelyMoveTo(currentScene);
    }

    protected override void _onLeaveScene(GameScene targetScene)
    {
        m_motionState = MotionState.Idle;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Age follows the game calendar, one year per year passed.
    /// </summary>
    protected override void _onYearChanged(int addYear)
    {
        info.Age += addYear;
    }

    protected override void _onSeasonChanged(int addSeason)
    {
    }

    protected override void _onDayChanged(int addDay)
    {
    }

    protected override void _onHourChanged(int addHour)
    {
    }

    protected override void _onMinuteChanged(int addMinute)
    {
    }

    public override bool reaction(int id,float SayChance=100)
    {
             return true;
    }
    #endregion
    #region Others
    /// <summary>
    /// goodsClass &gt; 0 limits the search to that goods class and index in the current scene;
    /// otherwise all scene goods are searched. Goods with a manager or without permission for this
    /// NPC are skipped. The first match on goods with an empty place wins; failing that, the last
    /// match is returned anyway, and null only when nothing matches.
    /// </summary>
    Action _findEnabledActOfClass(int classId, int goodsClass, int goodsIndex)
    {
        Action resultAct = null;
        GameScene gs = GameWorldManager.instance.sceneManager.currentScene;

        if (goodsClass > 0)
        {
            List<Goods> goodsList = gs.findGoodsList(goodsClass, goodsIndex);
            if (goodsList == null || goodsList.Count == 0)
            {
                Debug.LogWarning("Not found goods: classID:" + goodsClass + ",index:" + goodsIndex + ",sceneID:" + gs.sceneID);
                return null;
            }
            foreach (Goods goods in goodsList)
            {
                if (goods.manager != null || !goods.permission(this))
                    continue;

                var actDict = goods.getEnabledActDictWithClass(this);
                if (actDict.ContainsKey(classId))
                {
                    resultAct = actDict[classId];
                    if (goods.haveEmptyPlace)
                        return resultAct;
                }
            }
        }
        else
        {
            foreach (Goods goods in gs.goods)
            {
                if (goods.manager != null || !goods.permission(this))
                    continue;

                var actDict = goods.getEnabledActDictWithClass(this);
                if (actDict.ContainsKey(classId))
                {
                    resultAct = actDict[classId];
                    if (goods.haveEmptyPlace)
                        return resultAct;
                }
            }
        }

        if (resultAct == null)
            Debug.LogWarning("Not found Action: classID:" + classId + ",sceneID:" + gs.sceneID);

        return resultAct;
    }

    Action _findRandomEnabledActOfClass(TBL_AutoMotion am)
    {
        Action resultAct = null;
        // The shuffled copy makes the pick random while still preferring goods with an empty
        // place.
        List<Goods> goodsList = Func.RandomList<Goods>(GameWorldManager.instance.sceneManager.currentScene.goods);

        // FilterActionClass lists excluded action classes, e.g. "3;7" excludes classes 3 and 7; a
        // non-numeric entry makes Convert.ToInt32 throw FormatException.
        string[] filterActionConds = am.FilterActionClass.Split(new char[] { ';' },StringSplitOptions.RemoveEmptyEntries);
        List<int> filterActList = new List<int>();
        if(filterActionConds != null)
        {
            foreach (string filterText in filterActionConds)
                filterActList.Add(Convert.ToInt32(filterText));
        }

        foreach (Goods goods in goodsList)
        {
            if (goods.manager != null || !goods.permission(this))
                continue;

            var actDict = goods.getEnabledActDictWithClass(this);
            foreach (Action act in actDict.Values)
            {
                if (filterActList.Contains(act.data.ClassId))
                    continue;
                
                resultAct = act;
                if (goods.haveEmptyPlace)
                    return resultAct;
            }
        }

        return resultAct;
    }

    /// <summary>
    /// WakeUp and GoToSleep get 360 to 1200 game seconds. Other actions get 800 up to the next
    /// schedule change, capped at 7200; e.g. a countdown of 3000 gives 800 to 3000.
    /// </summary>
    void _buildRandomActTimer(Action act)
    {
        if (act.data.ActionId == (int)Action_ID.WakeUp || act.data.ActionId == (int)Action_ID.GoToSleep)
        {
            m_randomActTimer = Func.RandomNumberRange(360, 1200);
        }
        else
        {
            float maxTimer = m_nextMotionTimer > 7200f ? 7200f : m_nextMotionTimer;
            m_randomActTimer = Func.RandomNumberRange((float)minRandomActTime, maxTimer);
        }
    }

    /// <summary>
    /// Seconds from the clock, moved back by deltaTime, to the row's start. Values below -120 wrap
    /// by a day, so a start up to two minutes past still counts as due. E.g. clock 23:00 (82800)
    /// and start 06:00 (21600) give -61200+86400 = 25200; clock 12:01 and start 12:00 give -60, due
    /// now.
    /// </summary>
    float _getMotionTime(int nextMotionIdx, float deltaTime = 0)
    {
        GameWorldManager gw = GameWorldManager.instance;
        float timeSecond = gw.gameTime.hour * 60 * 60 + gw.gameTime.minute * 60 - deltaTime;
        float leftSecond = m_motionList[nextMotionIdx].StartHour * 60 * 60 + m_motionList[nextMotionIdx].StartMinute * 60 - timeSecond;
        if (leftSecond < -120)
            leftSecond += 86400f;

        return leftSecond;
    }

    void _updateReaction(TBL_AutoMotion motion)
    {
        GameWorldManager gw = GameWorldManager.instance;

        // Reactions run only within the player's talk distance.
        if (gw.player.getDistance(this) > gw.system.characterTalkDist)
            return;

        // Shared across the four slots so at most one line is spoken per frame, earlier slots
        // first.
        bool isReacted = false;
        _tryReaction(0, ref isReacted, motion.ConId1, motion.ReAction1);
        _tryReaction(1, ref isReacted, motion.ConId2, motion.ReAction2);
        _tryReaction(2, ref isReacted, motion.ConId3, motion.ReAction3);
        _tryReaction(3, ref isReacted, motion.ConId4, motion.ReAction4);
    }

    /// <summary>
    /// Needs reactionId &gt; 0; conId &gt; 0 also requires the player condition, while 0 or below
    /// means no condition. A slot is marked used only when ReactionSay succeeds.
    /// </summary>
    void _tryReaction(int num, ref bool isReacted, int conId, int reactionId)
    {
        if (isReacted || m_reactFlag[num])
            return;

        if (reactionId > 0)
        {
            if (conId > 0)
            {
                if (GameWorld.Player.CheckCondition(conId))
                {
                    if (ReactionSay(reactionId))
                    {
                        m_reactFlag[num] = true;
                        isReacted = true;
                    }
                }
            }
            else
            {
                if (ReactionSay(reactionId))
                {
                    m_reactFlag[num] = true;
                    isReacted = true;
                }
            }
        }
    }

    /// <summary>
    /// Says the first non-empty text whose MBTI mask fits this NPC. Returns true whenever the id
    /// exists, even if no text fit, so the calling slot is still marked used.
    /// </summary>
    public bool ReactionSay(int id)
    {
        Dictionary<int, TBL_Reaction> dict = TableDataManager<TBL_Reaction>.instance.getTbls();
        if (!dict.ContainsKey(id))
            return false;

        TBL_Reaction re = dict[id];
        if (_checkMBTI(re.MBTI1) && re.PlayerText1 != string.Empty)
        {
            say(re.PlayerText1, 5);
        }
        else if (_checkMBTI(re.MBTI2) && re.PlayerText2 != string.Empty)
        {
            say(re.PlayerText2, 5);
        }
        else if (_checkMBTI(re.MBTI3) && re.PlayerText3 != string.Empty)
        {
            say(re.PlayerText3, 5);
        }
        else if (_checkMBTI(re.MBTI4) && re.PlayerText4 != string.Empty)
        {
            say(re.PlayerText4, 5);
        }

        return true;
    }

    bool _checkMBTI(int MBTIMask)
    {
        if (Func.IsSomeValueInMask(MBTIMask, (int)MBTI.E) && info.EI > 0)
            return false;
        if (Func.IsSomeValueInMask(MBTIMask, (int)MBTI.I) && info.EI < 0)
            return false;
        if (Func.IsSomeValueInMask(MBTIMask, (int)MBTI.S) && info.SN > 0)
            return false;
        if (Func.IsSomeValueInMask(MBTIMask, (int)MBTI.N) && info.SN < 0)
            return false;
        if (Func.IsSomeValueInMask(MBTIMask, (int)MBTI.F) && info.FT > 0)
            return false;
        if (Func.IsSomeValueInMask(MBTIMask, (int)MBTI.T) && info.FT < 0)
            return false;
        if (Func.IsSomeValueInMask(MBTIMask, (int)MBTI.J) && info.PJ > 0)
            return false;
        if (Func.IsSomeValueInMask(MBTIMask, (int)MBTI.P) && info.PJ < 0)
            return false;
        return true;
    }



    #endregion
    #region Data

    /// <summary>
    /// Orders by minute of the day, e.g. 06:30 (390) before 12:00 (720).
    /// </summary>
    public class MotionSortComparer : IComparer<TBL_AutoMotion>
    {
        public int Compare(TBL_AutoMotion x, TBL_AutoMotion y)
        {
            int time1 = x.StartHour * 60 + x.StartMinute;
            int time2 = y.StartHour * 60 + y.StartMinute;

            if (time1 > time2)
                return 1;
            else if (time1 == time2)
                return 0;
            else
                return -1;
        }
    }
    #endregion
    #region Save & Load
    /// <summary>
    /// Writes info via XmlSerializer for its runtime type, then a flag element carrying motionTalk;
    /// xml_onLoad reads them in this order.
    /// </summary>
    protected override void xml_onSave(XmlTextWriter xWriter)
    {
        XmlSerializer Serializer = new XmlSerializer(info.GetType());
        Serializer.Serialize(xWriter, info);

        xWriter.WriteStartElement("flag");
        xWriter.WriteAttributeString("motionTalk", m_currentMotionTalkFlag.ToString());
        xWriter.WriteEndElement();
    }

    /// <summary>
    /// The serializer is built from info's runtime type, so info must be set before loading.
    /// </summary>
    protected override void xml_onLoad(XmlReader xReader)
    {
        XmlSerializer Serializer = new XmlSerializer(info.GetType());

        // Skips to the first element, which the serializer expects to be the NpcData root.
        do
        {
            xReader.Read();
        }
        while (xReader.NodeType != XmlNodeType.Element);

        info = (Serializer.Deserialize(xReader)) as NpcData;
        // Advances to the flag element; a missing attribute gives null, which Convert.ToBoolean
        // turns into false.
        do { xReader.Read(); } while (xReader.NodeType != XmlNodeType.Element);
        m_currentMotionTalkFlag = Convert.ToBoolean(xReader.GetAttribute("motionTalk"));
    }
    #endregion
};
