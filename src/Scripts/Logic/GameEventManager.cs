/*
 * Loads event definitions once, sorts them into lists by how often they are checked, and turns
 * each event's weight and unit into a per-check probability. Year, season, hour and minute
 * callbacks from the game clock roll each list's events and put the ones that pass into a pool.
 * update() then ranks the pool by priority into a FIFO queue and shows one queued event at a time
 * through the event UI, while no event is open and the scene-change lock is off. When the UI
 * reports the end, onEventEnded runs the result's functions, restarts the cooldown, records
 * trigger counts in the player's flag data and raises onEventResultEvent. init must run before
 * onGameStart, and onGameEnded releases the clock callbacks and clears pending state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameLogic;

/// <summary>
/// 游戏事件-事件管理器 脚本
/// </summary>
public class GameEventManager : GameLogic.ILogicObject
{
	#region Define
	/// <summary>
	/// 事件条件及方法名称
	/// </summary>
	public const string NAME_COND_Triggered = "已触发";
	/// <summary>
	/// These names are the keys of the static condition and function tables at the end of the
	/// class, and each entry is also built with the same name.
	/// </summary>
	public const string NAME_COND_NotTrigger = "未触发";
	public const string NAME_COND_ResultTriggered = "已触发结局";
	public const string NAME_COND_ResultNotTrigger = "未触发结局";
	public const string NAME_FUNC_Trigger = "触发";
	public const string NAME_FUNC_ClearCount = "重置计数";
	#endregion

	#region Delegate
	/// <summary>
	/// 事件结果更新委托申明
	/// </summary>
	/// <param name="er">事件结果</param>
	/// <param name="descList">结果-显示文本列表</param>
	public delegate void onEventResult(EventResult er,List<string> descList);

	/// <summary>
	/// 事件触发委托申明
	/// </summary>
	/// <param name="ed">触发事件数据</param>
	public delegate void onEventTrigger (EventData ed);
	#endregion

	#region Event
	/// <summary>
	/// 事件结果更新事件
	/// </summary>
	public event onEventResult onEventResultEvent;

	/// <summary>
	/// 事件触发事件
	/// </summary>
	public event onEventTrigger onEventTriggerEvent;
	#endregion

	#region Public Field
	/// <summary>
	/// Set true in triggerEvent and false in onEventEnded and clear; this class never reads it.
	/// </summary>
	public bool locked = false;
	#endregion

	#region Private Field
	/// <summary>
	/// Cooldown counted down by update; while above zero, _checkTriggerCondition rejects minute,
	/// hour and action events with priority below 10 that are not certain.
	/// </summary>
	private float m_cdTimer = 0f;
	/// <summary>
	/// True from triggerEvent until onEventEnded; update dequeues nothing while it is set, so
	/// queued events show one after another.
	/// </summary>
	private bool m_onEvent = false;

	/// <summary>
	/// 事件数据字典 -字典 [事件ID,事件数据]
	/// </summary>
	private Dictionary<string, EventData> m_eventDataDict = new Dictionary<string, EventData>();

	/// <summary>
	/// References cached by init; every other method assumes init has already run.
	/// </summary>
	private GameSceneManager m_sceneManager = null;
	private Player m_player = null;
	private GameWorldManager.GameTime m_gameTime = null;
	private GameWorldManager m_world = null;
	private ActionController m_playerActController = null;
	private GameEventUI_Frame m_eventUI = null;

	/// <summary>
	/// 事件检测频率 -文件数据列表
	/// </summary>
	private List<EventData> m_eventDataList_Year = new List<EventData>();
	private List<EventData> m_eventDataList_Season = new List<EventData>();
	private List<EventData> m_eventDataList_Hour = new List<EventData>();
	private List<EventData> m_eventDataList_Minute = new List<EventData>();
	/// <summary>
	/// Action events are rolled only on minute ticks while the player has a current act; new-game
	/// events are rolled once in onGameStart.
	/// </summary>
	private List<EventData> m_eventDataList_Action = new List<EventData>();
	private List<EventData> m_eventDataList_NewGame = new List<EventData>();

	/// <summary>
	/// Created in init and used for every probability roll.
	/// </summary>
	private System.Random m_random = null;

	/// <summary>
	/// Events that passed their checks since the last update; both pool and queue are searched
	/// before adding, so one EventData is never pending twice.
	/// </summary>
	private List<EventData> m_eventPool = new List<EventData>();
	/// <summary>
	/// Events chosen by filtrateEvents and waiting to be shown; update takes one per call.
	/// </summary>
	private Queue<EventData> m_triggerEvents = new Queue<EventData>();
    #endregion

    #region Property
    public float CDTimer
	{
		get { return m_cdTimer; }
	}

	public Dictionary<string, EventData> eventDataDict
	{
		get { return m_eventDataDict; }
	}

	public bool onEvent
	{
		get { return m_onEvent; }
	}
	#endregion

	#region Function
	/// <summary>
	/// 事件管理器初始化
	/// </summary>
	public void init()
	{
		// Needs GameWorldManager.instance to already hold its scene manager, player and game time.
		m_world = GameWorldManager.instance;
		m_sceneManager = m_world.sceneManager;
		m_player = m_world.player;
		m_gameTime = m_world.gameTime;
		m_playerActController = m_player.actController;
		m_eventUI = MainGame.instance.GetComponentInChildren<GameSceneStage>().gameUI.uiEvent;
		// The UI's end callback drives result handling, count recording and the cooldown restart.
		m_eventUI.onEndedEvent += this.onEventEnded;

		// Seeded from a new Guid's hash, so each run rolls a different sequence.
		m_random = new System.Random(System.Guid.NewGuid().GetHashCode());
		List<EventData> eDataList = EventData.loadDataByNameDict(DataPathManager.eventData + "EventName.dict");
		foreach(EventData ed in eDataList)
		{
			// A repeated id replaces the dictionary entry, but both copies are still added to a
			// check list.
			m_eventDataDict[ed.id] = ed;
			switch(ed.checkType)
			{
				case EventCheckType.Year:
					// Weight means one trigger per that many years, so weight 5 gives 0.2 per
					// yearly check; any other unit only logs a warning and leaves probability as
					// loaded.
					if (ed.weightUnit == 0) { ed.probability = 1.0 / ed.weight; }
					else { Debug.LogWarning("事件检测频率单位不符！:" + ed.id); }
					m_eventDataList_Year.Add(ed);
					break;
				case EventCheckType.Season:
					switch(ed.weightUnit)
					{
						case 0:
							// The clock replays the hour tick at minute 0, the season tick at hour
							// 0 and the year tick at season 0, so a year is 4 season checks, 96
							// hours and 5760 minutes. Unit 0 is years and unit 1 is seasons;
							// weight 2 years gives 1/8 per season check.
							ed.probability = 1 / (ed.weight * 4.0);
							break;
						case 1:
							ed.probability = 1.0 / ed.weight;
							break;
						default:
							Debug.LogWarning("事件检测频率单位不符！:" + ed.id);
							break;
					}
					// An event limited to fewer seasons is checked less often, so its chance is
					// raised to keep the yearly rate. For example, 0.125 limited to one season
					// becomes 0.5. Values already at 0.9 or above are left unscaled, and the cap
					// keeps scaled values below certainty.
					if(ed.probability < 0.9)
					{
						ed.probability *= 4.0 / (ed.triggerCond.seasonList.Count == 0 ? 4 : ed.triggerCond.seasonList.Count);
						if (ed.probability > 0.9) { ed.probability = 0.9; }
					}
					m_eventDataList_Season.Add(ed);
					break;
				case EventCheckType.Hour:
					switch(ed.weightUnit)
					{
						case 0:
							ed.probability = 1.0 / (ed.weight * 96);
							break;
						case 1:
							ed.probability = 1.0 / (ed.weight * 24);
							break;
						case 2:
							ed.probability = 1.0 / ed.weight;
							break;
						default:
							Debug.LogWarning("事件检测频率单位不符！:" + ed.id);
							break;
					}
					if(ed.probability < 0.9)
					{
						// Sums the allowed window in minutes; with no time ranges the whole
						// 1440-minute day counts.
						int timeLength = 0;
						if (ed.triggerCond.timeList.Count == 0) { timeLength = 1440; }
						else
						{
							foreach (TimeRange tr in ed.triggerCond.timeList)
							{
								timeLength += tr.timeLength;
							}
						}
						// Spreads the rate over the eligible hours only. For example, weight 1
						// year gives 1/96; with one season and a 60-minute window it becomes 1/96
						// × 96/(1 × 1) = 1, capped to 0.9.
						ed.probability *= 96.0 / ((ed.triggerCond.seasonList.Count == 0 ? 4 : ed.triggerCond.seasonList.Count) * (timeLength / 60.0));
						if (ed.probability > 0.9) { ed.probability = 0.9; }
					}
					m_eventDataList_Hour.Add(ed);
					break;
				case EventCheckType.Minute:
					switch(ed.weightUnit)
					{
						case 0:
							ed.probability = 1.0 / (ed.weight * 5760);
							break;
						case 1:
							ed.probability = 1.0 / (ed.weight * 1440);
							break;
						case 2:
							ed.probability = 1.0 / (ed.weight * 60);
							break;
						case 3:
							ed.probability = 1.0 / ed.weight;
							break;
						default:
							Debug.LogWarning("事件检测频率单位不符！:" + ed.id);
							break;
					}
					if(ed.probability < 0.9)
					{
						int timeLength = 0;
						if (ed.triggerCond.timeList.Count == 0) { timeLength = 1440; }
						else
						{
							foreach (TimeRange tr in ed.triggerCond.timeList)
							{
								timeLength += tr.timeLength;
							}
						}
						// Same rescaling per minute. For example, weight 1 season gives 1/1440;
						// with all 4 seasons and 120 minutes allowed it becomes 1/1440 × 5760/480
						// = 1/120.
						ed.probability *= 5760.0 / ((double)(ed.triggerCond.seasonList.Count == 0 ? 4 : ed.triggerCond.seasonList.Count) * timeLength);
						if (ed.probability > 0.9) { ed.probability = 0.9; }
					}
					m_eventDataList_Minute.Add(ed);
					break;
				// Action and new-game events get the plain unit conversion with no season or
				// time-window scaling.
				case EventCheckType.OnAction:
					switch(ed.weightUnit)
					{
						case 0:
							ed.probability = 1.0 / (ed.weight * 5760);
							break;
						case 1:
							ed.probability = 1.0 / (ed.weight * 1440);
							break;
						case 2:
							ed.probability = 1.0 / (ed.weight * 60);
							break;
						case 3:
							ed.probability = 1.0 / ed.weight;
							break;
						default:
							Debug.LogWarning("事件检测频率单位不符！:" + ed.id);
							break;
					}
					m_eventDataList_Action.Add(ed);
					break;
				case EventCheckType.NewGame:
					switch(ed.weightUnit)
					{
						case 0:
							ed.probability = 1.0 / (ed.weight * 5760);
							break;
						case 1:
							ed.probability = 1.0 / (ed.weight * 1440);
							break;
						case 2:
							ed.probability = 1.0 / (ed.weight * 60);
							break;
						case 3:
							ed.probability = 1.0 / ed.weight;
							break;
						default:
							Debug.LogWarning("事件检测频率单位不符！:" + ed.id);
							break;
					}
					m_eventDataList_NewGame.Add(ed);
					break;
					// Other check types are only stored in the dictionary, so they can be reached
					// through pushEvent(id) but are never rolled by the clock.
					default:
					break;
			}
		}
		Debug.Log("Load GameEvent Data.[" + eDataList.Count + "]");
		return;
	}

	/// <summary>
	/// 游戏开始时调用
	/// </summary>
	/// <param name="isNewGame">判断是否是新开游戏</param>
	public void onGameStart(bool isNewGame)
	{
		// These registrations are undone in onGameEnded; calling onGameStart twice without it
		// would register the handlers twice.
		m_world.gameTime.registerYearChangedEvent(this.onYearUpdate);
		m_world.gameTime.registerSeasonChangedEvent(this.onSeasonUpdate);
		m_world.gameTime.registerHourChangedEvent(this.onHourUpdate);
		m_world.gameTime.registerMinuteChangedEvent(this.onMinuteUpdate);

		// The first cooldown is a random value between the system's minimum and maximum.
		m_cdTimer = Func.RandomNumberRange(m_world.system.event_MinCDTime, m_world.system.event_MaxCDTime);

		//新开游戏时，检测新游戏事件
		if (isNewGame)
		{
			// New-game events go through the full check, including the roll; the cooldown does not
			// block them because their check type is not one it covers.
			foreach (EventData ed in m_eventDataList_NewGame)
			{
				if (this._checkTriggerCondition(ed))
				{
					this.pushEvent(ed);
				}
			}
		}
		//加载游戏时，调用触发检测
		else
		{
			// On load, the ticks that fall on the current time are replayed. For example, season
			// 0, hour 0, minute 0 fires the year, season, hour and minute checks in that order.
			GameWorldManager.GameTime gameTime = m_world.gameTime;
			bool isChangedYear = false, isChangedSeason = false, isChangedHour = false;
			if (gameTime.minute == 0) 
			{
				isChangedHour = true;
				if(gameTime.hour == 0) 
				{ 
					isChangedSeason = true;
					if (gameTime.season == 0) { isChangedYear = true; }
				}
			}
			if (isChangedYear) { onYearUpdate(1); }
			if (isChangedSeason) { onSeasonUpdate(1); }
			if (isChangedHour) { onHourUpdate(1); }
			onMinuteUpdate(1);
		}
	}

	/// <summary>
	/// 游戏结束时调用
	/// </summary>
	public void onGameEnded()
	{
		m_world.gameTime.releaseYearChangedEvent(this.onYearUpdate);
		m_world.gameTime.releaseSeasonChangedEvent(this.onSeasonUpdate);
		m_world.gameTime.releaseHourChangedEvent(this.onHourUpdate);
		m_world.gameTime.releaseMinuteChangedEvent(this.onMinuteUpdate);

		// Counts in the player's flag data are kept; only the flags, pool, queue and UI are reset.
		this.clear();
	}

	/// <summary>
	/// 初始化事件数据
	/// </summary>
	public void clear()
	{
		// The lists and the dictionary survive, so a new game can start without running init
		// again.
		locked = false;
		m_cdTimer = 0;
		m_onEvent = false;

		m_eventPool.Clear();
		m_triggerEvents.Clear();
		m_eventUI.clear();
	}

	/// <summary>
	/// 事件查找
	/// </summary>
	/// <param name="id">事件id</param>
	/// <returns></returns>
	public EventData findEvent (string id)
	{
		// An unknown id returns the default value instead of throwing.
		EventData ed; m_eventDataDict.TryGetValue(id, out ed);
		return ed;
	}

	/// <summary>
	/// 逻辑运算调用
	/// </summary>
	/// <param name="gameDeltaTime"></param>
	public void update (float gameDeltaTime)
	{
		//检测事件池
		if (m_eventPool.Count > 0)
		{
			// filtrateEvents works on a copy. Pooled events it does not queue are dropped with the
			// pool and can be rolled again on later ticks.
			this.filtrateEvents(new List<EventData>(m_eventPool.ToArray()));
			m_eventPool.Clear();
		}        

        // 触发事件检测
		if (m_triggerEvents.Count > 0 && !m_onEvent && !m_world.system.player_changeSceneLock)
		{
			// The event is dequeued before its main conditions are checked again, because the
			// scene or time may have changed while it waited; if the check fails, the event is
			// discarded.
			EventData ed = m_triggerEvents.Dequeue();

			if (this._checkMainConds(ed))
			{
                this.triggerEvent(ed);
			}
		}

		//事件间隔时间计时
		if (m_cdTimer > 0)
		{
			m_cdTimer -= gameDeltaTime;
			// Clamped so the timer stops at exactly zero.
			if (m_cdTimer <= 0) { m_cdTimer = 0; }
		}
	}

	/// <summary>
	/// 年更新事件
	/// </summary>
	/// <param name="add">增加的年份</param>
	public void onYearUpdate(int add)
	{
		//遍历年度事件
		foreach(EventData ed in m_eventDataList_Year)
		{
			// add is ignored here; only minute checks use it as a roll count.
			if (this._checkTriggerCondition(ed))
			{
				this.pushEvent(ed);
			}
		}
	}

	/// <summary>
	/// 季节更新事件
	/// </summary>
	/// <param name="add">增加的季节</param>
	public void onSeasonUpdate(int add)
	{
		//遍历季节事件
		foreach (EventData ed in m_eventDataList_Season)
		{
			if (this._checkTriggerCondition(ed))
			{
				this.pushEvent(ed);
			}
		}
	}

	/// <summary>
	/// 小时更新事件
	/// </summary>
	/// <param name="add">增加的小时</param>
	public void onHourUpdate (int add)
	{
		//遍历小时事件
		foreach (EventData ed in m_eventDataList_Hour)
		{
			if (this._checkTriggerCondition(ed))
			{
				this.pushEvent(ed);
			}
		}
	}

	/// <summary>
	/// 分钟更新事件
	/// </summary>
	public void onMinuteUpdate (int add)
	{
		//动作事件检测
		if (m_playerActController.currentAct != null)
		{
			//遍历动作事件
			foreach (EventData ed in m_eventDataList_Action)
			{
				// add is passed on as the roll count, so a tick covering several minutes gets one
				// roll per minute.
				if (this._checkTriggerCondition(ed,add))
				{
					this.pushEvent(ed);
				}
			}
		}

		//遍历分钟事件
		foreach (EventData ed in m_eventDataList_Minute)
		{
			if (this._checkTriggerCondition(ed,add))
			{
				this.pushEvent(ed);
			}
		}
	}

	/// <summary>
	/// 得到事件触发次数
	/// </summary>
	/// <param name="id">事件id</param>
	/// <returns></returns>
	public int getTriggerCount(string id)
	{
		CharacterFlagData.EventTriggerCount triggerCount;
		// Counts live in the player's flag data rather than in this manager, so clear() does not
		// reset them.
		if (m_player.flagData.eventCount.TryGetValue(id, out triggerCount))
		{
			return triggerCount.count;
		}
		return 0;
	}

	/// <summary>
	/// 得到事件结局触发次数
	/// </summary>
	/// <param name="id">事件id</param>
	/// <param name="num">结局序号</param>
	/// <returns></returns>
	public int getResultTriggerCount(string id, int num)
	{
		CharacterFlagData.EventTriggerCount triggerCount;
		// Returns 0 both when the event has never ended and when that result index was never
		// chosen.
		if (m_player.flagData.eventCount.TryGetValue(id, out triggerCount))
		{
			int count;
			if (triggerCount.resultCount.TryGetValue(num, out count))
			{
				return count;
			}
			return 0;
		}
		return 0;
	}

	/// <summary>
	/// 重置事件触发次数
	/// </summary>
	/// <param name="id">事件id</param>
	/// <returns></returns>
	public bool clearTriggerCount(string id)
	{
		// Removing the entry resets the total and every per-result count; returns false if the
		// event had none.
		return m_player.flagData.eventCount.Remove(id);
	}

	/// <summary>
	/// 像事件池中添加事件
	/// </summary>
	/// <param name="ed">事件</param>
	/// <param name="compel">强制调用 (true:立即触发 false:进入事件池)</param>
	/// <returns></returns>
	public bool pushEvent (EventData ed, bool compel = false)
	{
		//验证是否已经存在于事件池/列队
		if (m_triggerEvents.Contains(ed) || m_eventPool.Contains(ed)) { return false; }
		
		// A forced event opens the UI at once, skipping the pool, priority filtering, the cooldown
		// and the m_onEvent check.
		if(compel)
		{
			this.triggerEvent(ed);
			return true;
		}

		// Returning true only means the event was pooled; filtering can still drop it.
		m_eventPool.Add(ed);
		return true;
	}

	/// <summary>
	/// 像事件池中添加事件
	/// </summary>
	/// <param name="id">事件id</param>
	/// <param name="compel">强制调用 (true:立即触发 false:进入事件池)</param>
	/// <returns></returns>
	public bool pushEvent (string id, bool compel = false)
	{
		//验证id对应的事件是否存在
		if (!m_eventDataDict.ContainsKey (id)) { return false; }

		// pushEvent by id goes through the EventData overload, so the pending check still applies.
		return pushEvent(m_eventDataDict[id], compel);
	}
	
	/// <summary>
	/// 触发事件
	/// </summary>
	/// <param name="ed">事件数据</param>
	public void triggerEvent(EventData ed)
	{
		//将触发的事件显示在UI上
		m_onEvent = true;
		// Both flags are set before the UI opens; onEventEnded clears them.
		locked = true;
		m_eventUI.open(ed);

		if (onEventTriggerEvent != null) { onEventTriggerEvent(ed); }
	}

	//判断是否是必中事件
	private bool _isCertainlyTrigger(EventData ed)
	{
		// The tolerance absorbs rounding. Scaled probabilities are capped at 0.9, so this holds
		// only for values that already start at 1 or more, such as weight 1 in the event's own
		// unit.
		return ed.probability >= 0.999999;
	}

	/// <summary>
	/// 事件结束槽函数
	/// </summary>
	/// <param name="ed">事件数据</param>
	/// <param name="result">事件结果</param>
	public void onEventEnded(EventData ed, EventResult result)
	{
        //事件结束
        m_onEvent = false;
		// The flags are cleared before the result runs, so the next queued event can show even if
		// the result's functions throw.
		locked = false;

		//设置显示文本
		List<string> textList = new List<string>();
		// On an exception the method logs and returns, so no cooldown restart, count or result
		// event follows.
		try{ result.doFunctions(ref textList); }
		catch (System.Exception e)
		{
			Debug.LogError("事件方法运算出错! :" + ed.name + "/" + result.idx + result.name + "/"+ e);
			return;
		}

		//设置事件触发时间
		if (ed.priority < 10 && !this._isCertainlyTrigger(ed))
		{
			// Priority and certain events do not restart the cooldown.
			m_cdTimer = Func.RandomNumberRange(m_world.system.event_MinCDTime, m_world.system.event_MaxCDTime);
		}

		//添加结果触发次数
		CharacterFlagData.EventTriggerCount triggerCount;
		if(m_player.flagData.eventCount.TryGetValue(ed.id, out triggerCount))
		{
			// Each completion adds one to the event total and one to the chosen result's index;
			// the first completion creates both at 1.
			triggerCount.count++;
			if(triggerCount.resultCount.ContainsKey(result.idx))
			{
				triggerCount.resultCount[result.idx]++;
			}
			else
			{
				triggerCount.resultCount[result.idx] = 1;
			}
		}
		else
		{ 
			triggerCount = new CharacterFlagData.EventTriggerCount(1);
			m_player.flagData.eventCount[ed.id] = triggerCount;
			triggerCount.resultCount[result.idx] = 1;
		}

		//调用事件结果更新事件
        if (onEventResultEvent != null) { onEventResultEvent(result, textList); }
	}

	/// <summary>
	/// 过滤事件
	/// </summary>
	/// <param name="eds">存放满足触发条件的事件</param>
	public void filtrateEvents(List<EventData> eds)
	{
		//游戏事件排序
		eds.Sort( (left,right) => {
			// Sorts by priority, highest first. eds[0] below assumes a non-empty list; update only
			// calls this when the pool has entries.
			return -left.priority.CompareTo(right.priority);
		});

		//取优先级最大的事件
		int priority = eds[0].priority >= 10 ? 10 : eds[0].priority;

		//存在优先级事件
		if (priority == 10)
		{
			//添加所有优先级事件到事件列队中
			foreach (EventData ed in eds)
			{
				// With any priority of 10 or more, every such event plus every certain event is
				// queued in sorted order. For example, priorities 12, 10, 3 with the 3 certain
				// queue all three.
				if(ed.priority >= priority || this._isCertainlyTrigger(ed))
				{
					m_triggerEvents.Enqueue(ed);
				}
			}
		}
		//不存在优先级事件
		else
		{
			//提取最大优先事件到随机数堆栈
			List<EventData> tEventDatas = new List<EventData>();
			// i stops at the end of the leading run of equal top priority. Only one event of that
			// run is queued, picked by Func.Random, and then the certain events that follow. For
			// example, 5, 5, 2 queues one of the 5s, plus the 2 only if it is certain.
			int i = 0;
			for(; i < eds.Count; i++)
			{
				EventData ed = eds[i];
				if(ed.priority != priority) { break; }
				tEventDatas.Add(ed); 
			}
			//优先级事件中随机抽取一个事件添加到事件列队中
			m_triggerEvents.Enqueue(Func.Random(tEventDatas.ToArray()));
			//添加必定触发（触发概率=1）的事件到事件列队中
			for (; i < eds.Count; i++) 
			{
				EventData ed = eds[i];
				if (this._isCertainlyTrigger(ed))
				{
					m_triggerEvents.Enqueue(ed); 
				}
			}
		}
	}

	/// <summary>
	/// Checks run in this order: not already pending, under maxCount, cooldown, probability roll,
	/// then the main conditions. count rolls give a chance of 1-(1-p)^count; for example, p=0.1
	/// with 3 rolls gives 0.271.
	/// </summary>
	private bool _checkTriggerCondition(EventData ed, int count = 1)
	{
		//验证是否已经存在于事件池/列队
		if (m_eventPool.Contains(ed) || m_triggerEvents.Contains(ed)) { return false; }
		//验证触发次数
		if (ed.maxCount > 0 && this.getTriggerCount(ed.id) >= ed.maxCount) { return false; }
		//验证事件间隔时间
		if(m_cdTimer > 0)
		{
			// Year, season and new-game events ignore the cooldown.
			if (ed.checkType == EventCheckType.Minute || ed.checkType == EventCheckType.Hour || ed.checkType == EventCheckType.OnAction)
			{
				//非优先、必定触发事件，检查失败！
				if (ed.priority < 10 && !this._isCertainlyTrigger(ed))
				{
					return false;
				}
			}
		}

		//验证触发概率
		bool isChancePassed = false;
		//剩余时间发生随机数检测
		for(int i = 0; i < count; i++)
		{
			if (m_random.NextDouble() <= ed.probability) { isChancePassed = true; break; }
		}
		if (!isChancePassed) { return false; }	//剩余时间内均未通过触发概率事件

		//主条件检测
		return this._checkMainConds(ed);
	}

	/// <summary>
	/// Also used by update to check a queued event again. Scene, age, season and time checks each
	/// pass when their list is empty.
	/// </summary>
	private bool _checkMainConds(EventData ed)
	{
		//验证地点
		if(!this._checkScene(ed.triggerCond.sceneList))
		{
			return false;
		}
		//年龄限制
		if(!this._checkAge(ed.triggerCond.ageRangeList))
		{
			return false;
		}
		//验证季节
		if(!this._checkSeason(ed.triggerCond.seasonList))
		{
			return false;
		}
		//验证时间
		if(!this._checkTime (ed.triggerCond.timeList))
		{
			return false;
		}

		//主条件判定
		if (ed.triggerCond.condSetList.Count == 0) { return true; }
		else if (ed.triggerCond.isMainSubCondtionSet)
		{
			// In main/sub mode, the first two condition sets must both pass. Otherwise any single
			// passing set is enough.
			return ed.triggerCond.condSetList[0].check() && ed.triggerCond.condSetList[1].check();
		}
		else
		{
			foreach (ConditionSet cs in ed.triggerCond.condSetList)
			{
				if (cs.check()) { return true; }
			}
			return false;
		}
	}

	/// <summary>
	/// 检查地点
	/// </summary>
	/// <param name="sceneList">地点列表</param>
	/// <returns></returns>
	private bool _checkScene(List<int> sceneList)
	{
		if (sceneList.Count == 0) { return true; }
		// Scene ids above 0 must match the current scene, -1 matches the player's home and -2 the
		// school; other values never match.
		int playerSceneId = m_sceneManager.currentScene.sceneID;
		foreach(int sceneId in sceneList)
		{
			//场景ID > 0 匹配玩家当前场景
			if (sceneId > 0)
			{
				if (sceneId == playerSceneId) { return true; }
			}
			//场景ID == -1 匹配玩家家场景
			else if(sceneId == -1)
			{
				if (m_player.homeId == playerSceneId) { return true; }
			}
			//场景ID == -2 匹配玩家学校场景
			else if (sceneId == -2)
			{
				if (m_player.schoolId == playerSceneId) { return true; }
			}
		}
		return false;
	}

	/// <summary>
	/// 检查年龄
	/// </summary>
	/// <param name="arList">年龄范围列表</param>
	/// <returns></returns>
	private bool _checkAge(List<AgeRange> arList)
	{
		if (arList.Count == 0) { return true; }
		// Age is truncated to an int, and both ends of each range are inclusive.
		int playerAge = (int)m_player.info.Age.value;
		foreach (AgeRange ar in arList)
		{
			//角色年龄在范围之内，则通过检测
			if (playerAge >= ar.from && playerAge <= ar.to)	{ return true; }
		}
		return false;
	}

	//检查季节
	private bool _checkSeason(List<int> seasonList)
	{
		if (seasonList.Count == 0) { return true; }
		int curSeason = m_gameTime.season;
		foreach(int season in seasonList)
		{
			if(season == curSeason) { return true; }
		}
		return false;
	}

	//检查时间
	private bool _checkTime(List<TimeRange> trList)
	{
		if (trList.Count == 0) { return true; }
		foreach(TimeRange tr in trList)
		{
			// Each range is tested with the world's inTimeRange; any match passes.
			if (m_world.inTimeRange(tr.fromHour, tr.fromMinute, tr.toHour, tr.toMinute))
			{
				return true;
			}
		}
		return false;
	}

		///////////////****  ILogicObject  ****
	public string titleName { get { return "事件"; } }
	/// <summary>
	/// Returns a node holding this manager under the title "事件".
	/// </summary>
	public IndexNode<ILogicObject> createIndexNode()
	{
		// The static tables below take an ILogicObject target and cast it to GameEventManager. The
		// 触发 function calls pushEvent(id) without compel, so it goes through the pool, and 重置计数
		// removes the stored counts. The result conditions read args.value, cast to int, as the
		// result index.
		return new IndexNode<ILogicObject>(titleName, this);
	}

	/// <summary>
	/// 得到事件条件-字典列表
	/// </summary>
	public Dictionary<string, ConditionData> conditionDict { get { return _condDict; } }
	/// <summary>
	/// 得到事件方法-字典列表
	/// </summary>
	public Dictionary<string, FunctionData> functionDict { get { return _funcDict; } }
	/// <summary>
	/// 事件条件-字典
	/// </summary>
	public static Dictionary<string, ConditionData> _condDict =
		new Dictionary<string, ConditionData>()
	{
		{ NAME_COND_Triggered, new ConditionData(NAME_COND_Triggered, ValueArgs.Type.String, new List<ArgsInputType> { ArgsInputType.Event },
			(ILogicObject target, ValueArgs args) => { return (target as GameEventManager).getTriggerCount(args.str) > 0; }) },
		{ NAME_COND_NotTrigger, new ConditionData(NAME_COND_NotTrigger, ValueArgs.Type.String, new List<ArgsInputType> { ArgsInputType.Event },
			(ILogicObject target, ValueArgs args) => { return (target as GameEventManager).getTriggerCount(args.str) <= 0; }) },
		{ NAME_COND_ResultTriggered, new ConditionData(NAME_COND_ResultTriggered, ValueArgs.Type.StringValue, new List<ArgsInputType> { ArgsInputType.Event, ArgsInputType.Int },
			(ILogicObject target, ValueArgs args) => { return (target as GameEventManager).getResultTriggerCount(args.str,(int)args.value) > 0; }, "已触发[0]结局[1]") },
		{ NAME_COND_ResultNotTrigger, new ConditionData(NAME_COND_ResultNotTrigger, ValueArgs.Type.StringValue, new List<ArgsInputType> { ArgsInputType.Event, ArgsInputType.Int },
			(ILogicObject target, ValueArgs args) => { return (target as GameEventManager).getResultTriggerCount(args.str,(int)args.value) <= 0; }, "未触发[0]结局[1]") },
	};

	/// <summary>
	/// 事件方法-字典
	/// </summary>
	public static Dictionary<string, FunctionData> _funcDict =
		new Dictionary<string, FunctionData>()
	{
		{ NAME_FUNC_Trigger, new FunctionData(NAME_FUNC_Trigger, ValueArgs.Type.String, new List<ArgsInputType> { ArgsInputType.Event },
			(ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => { return (target as GameEventManager).pushEvent(args.str); })},
		{ NAME_FUNC_ClearCount, new FunctionData(NAME_FUNC_ClearCount, ValueArgs.Type.String, new List<ArgsInputType> { ArgsInputType.Event },
			(ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => { return (target as GameEventManager).clearTriggerCount(args.str); })},
	};
	#endregion
}
