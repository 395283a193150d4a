/*
 * Owns the player and all NPCs and passes each frame update, game-time tick, scene change and
 * calendar event on to every one of them. init must run first: it stores the player and, outside
 * scene-maker mode, creates the NPCs from the auto-motion table. onGameStart subscribes to the
 * game clock's year/season/day/hour/minute events and registers one AutoMotionUpdater per table
 * row. onGameEnded releases the five calendar handlers. The nested updater changes a scene's
 * goods, actions and conditions when its time of day arrives.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameCharacterManager : MonoBehaviour
{
	Player m_player = null;

	/// <summary>
	/// The dictionary and the list hold the same Npc objects: the dictionary gives lookup by id,
	/// and the list keeps creation order for iteration.
	/// </summary>
	Dictionary<int, Npc> m_npcDict = new Dictionary<int, Npc>();
	List<Npc> m_npcList = new List<Npc>();

	public Dictionary<int, Npc> npcDict
	{
		get
		{
			return m_npcDict;
		}
	}

	public List<Npc> npcList
	{
		get
		{
			return m_npcList;
		}
	}

	public Player player
	{
		get
		{
			return m_player;
		}
	}

	public void init(GameWorldManager world, Player p)
	{
		m_player = p;
		m_player.init();

		// 编辑器模式 不加载Npc
		if (!world.SceneMakerMode)
		{
			// 加载NPC数据 创建NPC对象
			Dictionary<int, TBL_AutoMotion> tblNpc = TableDataManager<TBL_AutoMotion>.instance.getTbls(0);
			foreach (TBL_AutoMotion npc in tblNpc.Values)
			{
				// Rows with NpcId 0 create no NPC, and when several rows share an NpcId only the
				// first one creates it.
				if (npc.NpcId != 0 && !m_npcDict.ContainsKey(npc.NpcId))
				{
					Npc newNpc = PrefabFactory.instance.create<Npc>(DataPathManager.resPrefabLoadPath + "Character/Npc");
					newNpc.transform.SetParent(this.transform);
					newNpc.cId = npc.NpcId;
					newNpc.faceId = npc.FaceId;
					newNpc.faceAgeType = npc.FaceAgeType;
					newNpc.name = npc.Name;

					m_npcDict[npc.NpcId] = newNpc;
					m_npcList.Add(newNpc);

					// init runs only after the id, face data and name are set and the NPC is in
					// both collections.
					newNpc.init();
					newNpc.registerLeaveSceneEvent(new Character.onLeaveSceneDelegate(_onNpcLeaveScene));
				}
			}
		}
	}

	void Awake()
	{
	}

	public void update(float deltaTime)
	{
		// 外部控制，自动响应SetActive
		m_player.update(deltaTime);
		// Inactive NPCs are skipped here, while onGameTimeUpdate below updates every NPC whether
		// active or not.
		foreach (Npc npc in m_npcList)
		{
			if (npc.gameObject.activeSelf)
				npc.update(deltaTime);
		}
	}

	public Npc findNpc(int cId)
	{
		// An unknown id returns null instead of throwing.
		if (!m_npcDict.ContainsKey(cId)) return null;
		return m_npcDict[cId];
	}

	public void setActive(bool isActive)
	{
		m_player.gameObject.SetActive(isActive);
		// Passing true re-activates only the player; the NPCs stay inactive until something else
		// enables them.
		if (!isActive)
		{
			// 关闭游戏时 关闭所有角色
			foreach (Npc npc in m_npcList)
			{
				npc.gameObject.SetActive(false);
			}
		}
	}

	public void onGameStart(bool isNewGame)
	{
		GameWorldManager gwm = GameWorldManager.instance;
		gwm.gameTime.registerYearChangedEvent(_onYearChanged);
		gwm.gameTime.registerSeasonChangedEvent(_onSeasonChanged);
		gwm.gameTime.registerDayChangedEvent(_onDayChanged);
		gwm.gameTime.registerHourChangedEvent(_onHourChanged);
		gwm.gameTime.registerMinuteChangedEvent(_onMinuteChanged);

		Dictionary<int, TBL_AutoMotion> tblNpc = TableDataManager<TBL_AutoMotion>.instance.getTbls(0);
		// One updater is created for every row, including rows whose NpcId is 0 or repeated, which
		// init skipped.
		foreach (TBL_AutoMotion tm in tblNpc.Values)
		{
			AutoMotionUpdater am = new AutoMotionUpdater(tm, player);
			gwm.gameTime.addListener(am);
		}

		m_player.onGameStart(isNewGame);
		foreach (Character npc in m_npcList)
		{
			npc.onGameStart(isNewGame);
		}
	}

	public void onGameEnded()
	{
		GameWorldManager gwm = GameWorldManager.instance;
		gwm.gameTime.releaseYearChangedEvent(_onYearChanged);
		gwm.gameTime.releaseSeasonChangedEvent(_onSeasonChanged);
		gwm.gameTime.releaseDayChangedEvent(_onDayChanged);
		gwm.gameTime.releaseHourChangedEvent(_onHourChanged);
		gwm.gameTime.releaseMinuteChangedEvent(_onMinuteChanged);

		m_player.onGameEnded();
		foreach (Character npc in m_npcList)
		{
			npc.onGameEnded();
		}
	}

	public void onGameTimeUpdate(float gameDeltaTime)
	{
		// 游戏时间变化将带动游戏角色变化
		m_player.onGameTimeUpdate(gameDeltaTime);
		foreach (Npc npc in m_npcList)
		{
			npc.onGameTimeUpdate(gameDeltaTime);
		}
	}

	public void onGameSceneChanged(GameScene gs)
	{
		m_player.onSceneChanged(gs);
		foreach (Npc npc in m_npcList)
		{
			npc.onSceneChanged(gs);
		}
	}

	void _onNpcLeaveScene(Character character, GameScene target)
	{
	}

	void _onYearChanged(int addYear)
	{
		m_player.onYearChanged(addYear);
		foreach (Character npc in m_npcList)
		{
			npc.onYearChanged(addYear);
		}
	}

	void _onSeasonChanged(int addSeason)
	{
		m_player.onSeasonChanged(addSeason);
		foreach (Character npc in m_npcList)
		{
			npc.onSeasonChanged(addSeason);
		}
	}

	void _onDayChanged(int addDay)
	{
		m_player.onDayChanged(addDay);
		foreach (Character npc in m_npcList)
		{
			npc.onDayChanged(addDay);
		}
	}

	void _onHourChanged(int addHour)
	{
		m_player.onHourChanged(addHour);
		foreach (Character npc in m_npcList)
		{
			npc.onHourChanged(addHour);
		}
	}

	void _onMinuteChanged(int addMinute)
	{
		m_player.onMinuteChanged(addMinute);
		foreach (Character npc in m_npcList)
		{
			npc.onMinuteChanged(addMinute);
		}
	}

	/// <summary>
	/// Game-clock listener for one auto-motion table row; the clock uses minuteKey as the minute of
	/// day at which to call onTime.
	/// </summary>
	public class AutoMotionUpdater : GameWorldManager.GameTime.IGameTimeListener
	{
		int m_minuteKey;
		/// <summary>
		/// Starts false and is never set here; newGameActivate reports it to the clock.
		/// </summary>
		public bool onNewGameActivate = false;

		TBL_AutoMotion m_motionData;


		Player m_player;
		public AutoMotionUpdater(TBL_AutoMotion am, Player player)
		{
			m_motionData = am;
			// Minute of day, e.g. StartHour 7 and StartMinute 30 give 7 * 60 + 30 = 450.
			m_minuteKey = m_motionData.StartHour * 60 + m_motionData.StartMinute;

			m_player = player;
		}

		public int minuteKey
		{
			get { return m_minuteKey; }
		}

		public bool newGameActivate
		{
			get { return onNewGameActivate; }
		}

		/// <summary>
		/// addMinute is ignored; every call applies the whole row once.
		/// </summary>
		public void onTime(int addMinute)
		{
			addItem_Activate(m_motionData);
		}

		public void addItem_Activate(TBL_AutoMotion am)
		{
			// A failed player condition or a missing scene stops the method before any change is
			// made.
			if (!m_player.CheckCondition(am.ConditionId, 0))
				return;

			GameScene gs = GameWorldManager.instance.sceneManager.findScene(am.SceneId);
			if (gs == null)
				return;

			// Fixed order: goods are deleted then added, then actions, then conditions, each
			// removal before its addition, so a row may remove and re-add the same entry.
			if (am.DelItem != null && am.DelItem != string.Empty)
			{
				List<int[]> delItem = _getAddItemDatas(am.DelItem);
				foreach (int[] item in delItem)
				{
					gs.destroyTempGoods(item[0], item[1], item[2]);
				}
			}

			// 增加场景物品
			if (am.AddItem != null && am.AddItem != string.Empty)
			{
				List<int[]> addItem = _getAddItemDatas(am.AddItem);
				foreach (int[] item in addItem)
				{
					gs.createTempGoods(item[0], item[1], item[2]);
				}
			}

			if (am.DelAction != null && am.DelAction != string.Empty)
			{
				List<int[]> data = _getAddItemDatas(am.DelAction);
				foreach (int[] item in data)
				{
					gs.removeAction(item[0], item[1], item[2]);
				}
			}

			if (am.AddAction != null && am.AddAction != string.Empty)
			{
				List<int[]> data = _getAddItemDatas(am.AddAction);
				foreach (int[] item in data)
				{
					gs.addAction(item[0], item[1], item[2]);
				}
			}

			if (am.DelCondition != null && am.DelCondition != string.Empty)
			{
				List<int[]> data = _getAddItemDatas(am.DelCondition);
				foreach (int[] item in data)
				{
					gs.removeTempCondition(item[0], item[1], item[2]);
				}
			}

			if (am.AddCondition != null && am.AddCondition != string.Empty)
			{
				List<int[]> data = _getAddItemDatas(am.AddCondition);
				foreach (int[] item in data)
				{
					gs.addTempCondition(item[0], item[1], item[2]);
				}
			}
		}

		/// <summary>
		/// Parses "a,b,c;d,e,f" into three-int arrays. Empty pieces are dropped, so "1,,2,3;" gives
		/// [1,2,3]. An entry without exactly three numbers is logged and skipped: "1,2,3;4,5" gives
		/// only [1,2,3]. A non-numeric piece makes Convert.ToInt32 throw.
		/// </summary>
		List<int[]> _getAddItemDatas(string dataStr)
		{
			List<int[]> retDatas = new List<int[]>();
			string[] addItemsData = dataStr.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (string itemData in addItemsData)
			{
				int[] tempItemData = new int[3];
				string[] numList = itemData.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
				if (numList.Length != 3)
				{
					Debug.LogWarning("Bad Data! :" + dataStr);
					continue;
				}

				for (int i = 0; i < 3; i++)
				{
					tempItemData[i] = Convert.ToInt32(numList[i]);
				}

				retDatas.Add(tempItemData);
			}

			return retDatas;
		}
	}
}
