/*
 * Runs one game scene as a Unity component that owns the scene's parts: roads, stairs, doors,
 * goods, places, characters, gates, backgrounds and a separate gateway. Layout is written to and
 * read from a binary ".scene" file. buildScene turns that config into live parts, sorting each one
 * through _onPartLoad into per-type lists. It then fills goods packs, from item tables for a new
 * game or from data xml_load read earlier, so xml_load must run before buildScene(false). buildMap
 * and buildActions feed the built parts into the shared Map and the gateway's actions, and static
 * condition and function tables let scripted logic query and change goods here.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using GameLogic;

/// <summary>
/// Registers the component under this path in the Unity editor's component menu.
/// </summary>
[AddComponentMenu("场景/场景")]
public class GameScene : MonoBehaviour, ILogicObject, IGoodsPackOwner
{
    /// <summary>
    /// Holds per-goods runtime state that differs from the loaded config, keyed by goods uId in
    /// m_goodsExSaveData. _buildGoodsExSaveData fills it, xml_save writes it, xml_load reads it
    /// back and buildScene applies it. A field left at 0 or null means nothing to restore for that
    /// aspect.
    /// </summary>
    public class GoodsExSaveData
    {
        /// <summary>
        /// 0 means no use condition; buildScene and xml_save both skip a 0 value.
        /// </summary>
        public int                              condition;
        /// <summary>
        /// Null means the goods' action list was not changed, so buildScene keeps the configured
        /// actions.
        /// </summary>
        public List<int>                        actIdList;
        public LifeSaveData                     lifeData;
        public List<GoodsPack.ItemLifeSaveData> itemsData;
    }

    /// <summary>
    /// Durability and remaining life of a durable goods, copied into g.lifeData by buildScene.
    /// </summary>
    public class LifeSaveData
    {
        public float    durability;
        public float    lifeTime;
    }

    /// <summary>
    /// One item lying in the scene's own pack, with the local position it had when saved; xml_load
    /// fills these and buildScene places them.
    /// </summary>
    public class ScenePackSaveData
    {
        public Vector3 pos; 
        public GoodsPack.ItemLifeSaveData lifeData = new GoodsPack.ItemLifeSaveData();
    }

    /// <summary>
    /// Built only inside buildScene to collect the goods that share a non-zero groupId before
    /// linking them to their manager.
    /// </summary>
    public class GoodsGroup
    {
        public Goods        manager;
        public List<Goods>  members = new List<Goods>();
    }

    /// <summary>
    /// Keys of _condDict; each one is also passed to its ConditionData as that entry's name.
    /// </summary>
    public const string NAME_COND_ID = "ID";
    public const string NAME_COND_HaveGoods = "拥有物品";
    public const string NAME_COND_HaveGoodsClass = "拥有某类物品";
    public const string NAME_COND_HaveAction = "拥有行为";
    public const string NAME_COND_HaveActionClass = "拥有某类行为";

    /// <summary>
    /// Keys of _funcDict, used the same way as the condition names above.
    /// </summary>
    public const string NAME_FUNC_AddGoods = "添加物品";
    public const string NAME_FUNC_RemoveGoods = "移除物品";
    public const string NAME_FUNC_AddGoodsCondition = "增加物品使用条件";
    public const string NAME_FUNC_RemoveGoodsCondition = "移除物品使用条件";
    public const string NAME_FUNC_AddGoodsAction = "增加物品行为";
    public const string NAME_FUNC_RemoveGoodsAction = "移除物品行为";
    /// <summary>
    /// Base id for the gateway's generated actions: the leave action uses it as is and the travel
    /// action to a scene uses actIdFlag + sceneID, so scene 3 gets 1000003.
    /// </summary>
    public static int actIdFlag = 1000000;

    public int          sceneID;
    public string       sceneName;
    /// <summary>
    /// The scene's own pack, for items placed directly in the scene rather than inside a goods;
    /// this component is its owner through IGoodsPackOwner.
    /// </summary>
    public GoodsPack    goodsPack = new GoodsPack();
    public List<string> nameList;

    private string                      m_extTag;
    /// <summary>
    /// Scene bounds; size and offset are written to and read from the .scene file and exposed
    /// through the size and offset properties.
    /// </summary>
    private BoxCollider2D               m_bc;
    /// <summary>
    /// Serialized description of every part except the gateway. buildConfigData or _loadConfigData
    /// fills it, and buildScene turns it into objects. clearAllData does not empty it, so the scene
    /// can be released and rebuilt from the same data.
    /// </summary>
    private List<Part.BaseData>         m_partsConfigData = new List<Part.BaseData>();
    /// <summary>
    /// Kept apart from m_allParts, so clearAllData neither destroys it nor drops the reference.
    /// </summary>
    private Gateway                     m_gateway;
    private List<WaitEvent>             m_waitEventList = new List<WaitEvent>();
    private List<Road>                  m_roads = new List<Road>();
    private List<Door>                  m_doors = new List<Door>();
    private List<Stair>                 m_stairs = new List<Stair>();
    private List<Goods>                 m_goods = new List<Goods>();
    private List<Place>                 m_places = new List<Place>();
    private List<Player>                m_characters = new List<Player>();
    private List<Gate>                  m_gates = new List<Gate>();
    private List<Background>            m_bkgs = new List<Background>();
    /// <summary>
    /// Every registered part except the gateway; clearAllData destroys each of these objects.
    /// </summary>
    private List<Part>                  m_allParts = new List<Part>();
    private LightManager                m_lightManager;
    /// <summary>
    /// Light state read by xml_load; onGameStart passes it to the light manager only when a saved
    /// game is continued.
    /// </summary>
    private string                      m_powerOnLightData;
    /// <summary>
    /// Filled by xml_load and used by buildScene to restore items in the scene pack; a new game
    /// clears it first.
    /// </summary>
    private List<ScenePackSaveData>     m_scenePackSaveData = new List<ScenePackSaveData>();
    /// <summary>
    /// Keyed by goods uId; xml_load fills it before buildScene, and _buildGoodsExSaveData rebuilds
    /// it from the live goods just before saving.
    /// </summary>
    private Dictionary<int, GoodsExSaveData>   m_goodsExSaveData = new Dictionary<int, GoodsExSaveData>();

    public Gateway gateway
    {
        get { return m_gateway; }
    }

    public List<Road> roads
    {
        get { return m_roads; }
    }

    public List<Door> doors
    {
        get { return m_doors; }
    }

    public List<Stair> stairs
    {
        get { return m_stairs; }
    }

	public List<Goods> goods
    {
        get { return m_goods; }
    }

	public List<Place> places
    {
        get { return m_places; }
    }

    public List<Player> characters
    {
        get { return m_characters; }
    }

    public List<Gate> gates
    {
        get { return m_gates; }
    }

    public List<Background> bkgs
    {
        get { return m_bkgs; }
    }

    public List<Part> parts
    {
        get { return m_allParts; }
    }

	/// <summary>
	/// Both properties read the collider cached in Awake, so they are only valid after Awake or
	/// loadLocalData has run.
	/// </summary>
	public Vector2 offset
	{
		get { return m_bc.offset; }
	}

	public Vector2 size
	{
		get { return m_bc.size; }
	}

    public LightManager lightManager
    {
        get { return m_lightManager; }
    }

    /// <summary>
    /// Caches the collider and light manager and binds the scene pack to this scene. loadLocalData
    /// calls it directly too, so these references are set before hierarchy parts are processed.
    /// </summary>
    void Awake()
    {
		m_bc = transform.GetComponent<BoxCollider2D> ();
        goodsPack.bind(this);
        goodsPack.packName = sceneName;
        // With 9999 slots the scene pack, unlike a goods pack, is in practice never reported full.
        goodsPack.maxStoreCount = 9999;
        m_lightManager = GetComponent<LightManager>();        
    }

    void Start()
    {

    }

    void Update()
    {

    }

    void OnDestroy()
    {

    }

    /// <summary>
    /// Ticks every goods with the frame delta; it is called from outside, since Unity's Update here
    /// is empty.
    /// </summary>
    public void update(float deltaTime)
    {
        foreach (Goods g in m_goods)
        {
            g.update(deltaTime);
        }
    }

    public void init()
    {
        m_lightManager.init();
    }

    /// <summary>
    /// Starts all goods first, then the light manager; for a loaded game the saved light data is
    /// assigned after the manager's own start call.
    /// </summary>
    public void onGameStart(bool isNewGame)
    {
        foreach (Goods g in m_goods)
        {
            g.onGameStart(isNewGame);
        }

        m_lightManager.onGameStart();

        if (!isNewGame)
        {
            m_lightManager.powerOnLightData = m_powerOnLightData;
        }
    }

    public void onGameEnded()
    {
        foreach (Goods g in m_goods)
        {
            g.onGameEnded();
        }

        m_lightManager.onGameEnded();
    }

    /// <summary>
    /// Lights only advance while this scene is the current one, but goods and the scene pack
    /// advance in game time for every scene.
    /// </summary>
    public void onGameTimeUpdate(float gameDeltaTime)
    {
        if(GameWorldManager.instance.sceneManager.currentScene == this)
        {
            m_lightManager.onGameTimeUpdate(gameDeltaTime);
        }

        // Walking from the end keeps the loop valid if a goods removes itself from m_goods during
        // its update.
        for (int i = m_goods.Count - 1; i >= 0; i--)
        {
            m_goods[i].onGameTimeUpdate(gameDeltaTime);
        }

        goodsPack.onGameTimeUpdate(gameDeltaTime);
    }

    public void onMinuteChanged(int addMinute)
    {
        foreach (Goods g in m_goods)
        {
            g.onMinuteChanged(addMinute);
        }
    }

    /// <summary>
    /// Matches on partId, the prefab or type id, not on the per-instance uId; true if any goods in
    /// the scene has it.
    /// </summary>
    public bool haveGoods(int id)
    {
        foreach (Goods g in m_goods)
        {
            if(g.partId == id)
            {
                return true;
            }
        }

        return false;
    }

    public bool haveGoodsWithClass(int classId)
    {
        foreach (Goods g in m_goods)
        {
            if (g.classID == classId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when any goods has the action id as a key in its actionDict.
    /// </summary>
    public bool haveAction(int id)
    {
        foreach (Goods g in m_goods)
        {
            if (g.actionDict.ContainsKey(id))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when any goods lists the action class in its actionClassList.
    /// </summary>
    public bool haveActionWithClass(int classId)
    {
        foreach (Goods g in m_goods)
        {
            if (g.actionClassList.Contains(classId))
            {
                return true;
            }
        }

        return false;
    }
        
    /// <summary>
    /// Returns the first goods in m_goods order with this class and index, or null; findGoodsList
    /// returns every match instead.
    /// </summary>
    public Goods findGoods(int classId, int index)
    {
        foreach (Goods g in m_goods)
        {
            if (g.classID == classId && g.index == index)
            {
                return g;
            }
        }

        return null;
    }

    /// <summary>
    /// Never returns null; an empty list means no goods matched, which the add and remove methods
    /// below treat as "not found".
    /// </summary>
    public List<Goods> findGoodsList(int classId, int index)
    {
        List<Goods> ret = new List<Goods>();

        foreach (Goods g in m_goods)
        {
            if (g.classID == classId && g.index == index)
            {
                ret.Add(g);
            }
        }

        return ret;
    }

    /// <summary>
    /// Lookup by uId, the per-instance number that loadLocalData gives as 1..n in hierarchy order.
    /// </summary>
    public Goods findGoods(int uId)
    {
        foreach (Goods g in m_goods)
        {
            if (g.uId == uId)
            {
                return g;
            }
        }
        return null;
    }

    /// <summary>
    /// 场景持有者
    /// </summary>
    public GameScene locatedScene
    {
        get
        {
            return this;
        }
    }
    
    /// <summary>
    /// Makes the item visible and pushes it back in z by 0.00001 per item already counted in the
    /// pack. With 3 items, z drops by 0.00003, so items stacked in the scene do not share one
    /// depth.
    /// </summary>
    public void onAddItem(ItemGoods ig, bool isLoadData)
    {
        ig.visible = true;

        Vector3 pos = ig.transform.localPosition;
        pos.z -= goodsPack.itemList.Count * 0.00001f;
        ig.transform.localPosition = pos;
    }

    public void onRemoveItem(ItemGoods ig)
    {
        ig.visible = false;
    }

    /// <summary>
    /// Destroys each item's GameObject.
    /// </summary>
    public void onClearPack()
    {
        foreach (ItemGoods ig in goodsPack.itemList)
        {
            Destroy(ig.gameObject);
        }
    }

    /// <summary>
    /// Applies the action to every goods sharing the class and index, not just the first; it
    /// returns false only when none match.
    /// </summary>
    public bool addAction(int classId, int index, int actId)
    {
        List<Goods> goodsList = findGoodsList(classId, index);
        if(goodsList.Count == 0)
        {
            Debug.LogWarning("Not found goods! classId:" + classId + ",index:"+index);
            return false;
        }

        foreach(Goods g in goodsList)
        {
            g.addAction(actId);
        }

        return true;
    }

    public void removeAction(int classId, int index, int actId)
    {
        List<Goods> goodsList = findGoodsList(classId, index);
        if(goodsList.Count == 0)
        {
            Debug.LogWarning("Not found goods! classId:" + classId + ",index:"+index);
            return;
        }

        foreach (Goods g in goodsList)
        {
            g.removeAction(actId);
        }        
    }

    /// <summary>
    /// Replaces the use condition on every matching goods; a non-zero condition is later kept in
    /// the save by _buildGoodsExSaveData.
    /// </summary>
    public void addTempCondition(int classId, int index, int conditionId)
    {
        List<Goods> goodsList = findGoodsList(classId, index);
        if (goodsList.Count == 0)
        {
            Debug.LogWarning("Not found goods! classId:" + classId + ",index:"+index);
            return;
        }

        foreach (Goods g in goodsList)
        {
            g.setUseCondition(conditionId);
        }   
    }

    /// <summary>
    /// Resets the use condition of each matching goods to 0, the value that save and rebuild both
    /// treat as "no condition".
    /// </summary>
    public void removeTempCondition(int classId, int index, int conditionId)
    {
        List<Goods> goodsList = findGoodsList(classId, index);
        if (goodsList.Count == 0)
        {
            Debug.LogWarning("Not found goods! classId:" + classId + ",index:"+index);
            return;
        }
        
        foreach (Goods g in goodsList)
        {
            g.setUseCondition(0);
        }    
    }

    /// <summary>
    /// Checks in order: the goods exists, the item id is in item table 0, and the goods' pack has
    /// room. Any failure logs a warning and returns null; otherwise the pack creates the item.
    /// </summary>
    public ItemGoods createTempGoods(int uId, int itemId)
    {    
        Goods goods = findGoods(uId);
        if(goods == null)
        {
            Debug.LogWarning("Not found goods! uId:" + uId);
            return null;
        }

        TBL_Item item;
        if (!TableDataManager<TBL_Item>.instance.getTbls(0).TryGetValue(itemId, out item))
        {
            Debug.LogWarning("Not found TBL_Item data! itemId:" + itemId);
            return null;
        }
        if (!goods.goodsPack.haveEmptySpace)
        {
            Debug.LogWarning("Pack is Full! :SceneId:" + sceneID + ", Goods:" + goods.name);
            return null;
        }

        return goods.goodsPack.create(item, false);
    }

    /// <summary>
    /// Same checks as the uId overload, but the goods is the first match for class and index.
    /// </summary>
    public ItemGoods createTempGoods(int classId, int index, int itemId)
    { 
        Goods goods = findGoods(classId, index);
        if(goods == null)
        {
            Debug.LogWarning("Not found goods! classId:" + classId + ",index:"+index);
            return null;
        }

        TBL_Item item;
        if (!TableDataManager<TBL_Item>.instance.getTbls(0).TryGetValue(itemId, out item))
        {
            Debug.LogWarning("Not found item! itemId:" + itemId);
            return null;
        }
        if(!goods.goodsPack.haveEmptySpace)
        {
            Debug.LogWarning("Pack is Full! :SceneId:" + sceneID + ", Goods:" + goods.name);
            return null;
        }

        return goods.goodsPack.create(item, false);
    }

    /// <summary>
    /// Builds an item record in place of a table lookup, setting only ActionId, Durability and
    /// Time, for items defined by an action and life values.
    /// </summary>
    public ItemGoods createTempGoods(int classId, int index
    , int actId, float durability, float lifeTime, int uId = 0)
    {
        Goods goods = findGoods(classId, index);
        if(goods == null)
        {
            Debug.LogWarning("Not found goods! classId:" + classId + ",index:"+index);
            return null;
        }
        if(!goods.goodsPack.haveEmptySpace)
        {
            Debug.LogWarning("Pack is Full! :SceneId:" + sceneID + ", Goods:" + goods.name);
            return null;
        }

        TBL_Item item = new TBL_Item();
        item.ActionId = actId;
        item.Durability = durability;
        item.Time = lifeTime;

        return goods.goodsPack.create(item, false);
    }

    /// <summary>
    /// Asks the first matching goods' pack to destroy the item id; a missing goods is ignored
    /// without a warning.
    /// </summary>
    public void destroyTempGoods(int classId, int index, int itemId)
    {
        Goods goods = findGoods(classId, index);
        if(goods != null)
        {
            goods.goodsPack.destroy(itemId);
        }
    }

    /// <summary>
    /// Empties the shared Map, every part list, both save-data buffers and the scene pack, and
    /// destroys all parts in m_allParts. m_partsConfigData and m_gateway are left as they are, so
    /// buildScene can run again.
    /// </summary>
    public void clearAllData()
    {
        clearMap();

        m_roads.Clear();
        m_doors.Clear();
        m_stairs.Clear();
        m_characters.Clear();
		m_goods.Clear();
        m_places.Clear();
        m_gates.Clear();
        m_bkgs.Clear();

        // DestroyImmediate removes the objects at once, not at the end of the frame, and also
        // works outside play mode.
        foreach(Part p in m_allParts)
        {
            DestroyImmediate(p.gameObject);    
        }
        m_allParts.Clear();        
        m_scenePackSaveData.Clear();
        m_goodsExSaveData.Clear();

        goodsPack.clear();
    }

    /// <summary>
    /// Instantiates every configured part, links goods groups, then fills goods and scene packs. It
    /// returns false when there is no config or a prefab cannot be created. On a failure, parts
    /// created before it stay registered.
    /// </summary>
    public bool buildScene(bool newGame = false)
    {
        if (m_partsConfigData.Count == 0)
        {
            return false;
        }

        PrefabFactory prefabFactory = PrefabFactory.instance;

        foreach (Part.BaseData bd in m_partsConfigData)
        {
            Part part = prefabFactory.createPart(bd.partId);
            if(part == null)
            {
                Debug.LogWarning("Build Scene Parts failed! :" + this.name + "/partID:" + bd.partId);
			    return false;
            }

            _onPartLoad(part, bd);
        }

        // Goods with groupId 0 are ungrouped. For a group, the last goods marked isManager becomes
        // the manager and every other goods becomes a member.
        Dictionary<int, GoodsGroup> groupsDict = new Dictionary<int, GoodsGroup>();
        foreach (Goods g in goods)
        {
            if(g.groupId == 0)
            {
                continue;
            }
            if(!groupsDict.ContainsKey(g.groupId))
            {
                groupsDict[g.groupId] = new GoodsGroup();
            }
            if(g.isManager)
            {
                groupsDict[g.groupId].manager = g;
            }
            else
            {
                groupsDict[g.groupId].members.Add(g);    
            }      
        }
        // A group with no manager is skipped, so its members keep whatever manager they had.
        foreach(GoodsGroup group in groupsDict.Values)
        {
            if(group.manager == null)
            {
                continue;
            }
            // Cleared first so that rebuilding a scene does not leave duplicate members in the
            // manager's list.
            group.manager.memberList.Clear();
            foreach(Goods g in group.members)
            {
                g.manager = group.manager;
                group.manager.memberList.Add(g);
            }
        }

        #region goods
        Dictionary<int, TBL_Item> tbl_items = TableDataManager<TBL_Item>.instance.getTbls(0);

        if (newGame)
        {
            m_scenePackSaveData.Clear(); // 新游戏不带存档里地上的物品
            //fill goods' in pack.
            foreach (Goods g in m_goods)
            {
                // Only goods with store type Null or Storage start with the items in their
                // itemIdList; ids missing from table 0 are logged and skipped.
                if(g.storeType == Goods.StoreType.Null || g.storeType == Goods.StoreType.Storage)
                {
                    foreach (int itemId in g.itemIdList)
                    {
                        TBL_Item item;
                        if (!tbl_items.TryGetValue(itemId, out item))
                        {
                            Debug.LogWarning("Not found TBL_Item data. ID:" + itemId);
                            continue;
                        }

                        g.goodsPack.create(item, false);
                    }                    
                }
            }
        }
        else//load save data
        {
            // Restores each goods that has an entry in m_goodsExSaveData; goods without one keep
            // their configured state.
            foreach(Goods g in m_goods)
            {
                if(m_goodsExSaveData.ContainsKey(g.uId))
                {
                    GoodsExSaveData saveData = m_goodsExSaveData[g.uId];
                    if (saveData.condition != 0)
                    {
                        g.setUseCondition(saveData.condition);
                    }
                    if(saveData.lifeData != null)
                    {
                        g.lifeData.set(saveData.lifeData.durability, saveData.lifeData.lifeTime);
                    }

                    // Actions are rebuilt once, after both the action list and the pack contents
                    // are restored, when either of them changed.
                    bool rebuildActions = false;
                    if(saveData.actIdList != null)
                    {
                        // Marks the list as changed so the next save writes it again instead of
                        // falling back to the config.
                        g.actListChanged = true;

                        rebuildActions = true;
                        g.actionIDList.Clear();
                        g.actionIDList.AddRange(saveData.actIdList);
                    }

                    if(saveData.itemsData != null)
                    {
                        rebuildActions = true;
                        foreach(GoodsPack.ItemLifeSaveData lifeData in saveData.itemsData)
                        {
                            g.goodsPack.load(lifeData);
                        }
                    }

                    if(rebuildActions)
                    {
                        g.buildActions(true);
                    }
                }
            }
        }

        // Runs for both paths, but a new game has already cleared the list. The position is set
        // after load, so the saved x, y and z replace any placement made while the item was added.
        foreach(ScenePackSaveData saveData in m_scenePackSaveData)
        {
            ItemGoods ig = goodsPack.load(saveData.lifeData);
            if(ig != null)
            {
                ig.transform.localPosition = saveData.pos;
            }    
        }

        #endregion
        return true;
    }

    /// <summary>
    /// Unlike clearAllData alone, this also tells the prefab factory to release its assets.
    /// </summary>
    public void releaseScene()
    {
        clearAllData();

        PrefabFactory.instance.releaseAssets();
    }

	/// <summary>
	/// Rebuilds the gateway's travel actions and then every goods' actions. Example: with scenes 1,
	/// 2 and 3 and this scene being 2, the gateway gets 1000000 (leave), 1000001 and 1000003. Each
	/// action's ClassId equals its ActionId.
	/// </summary>
	public void buildActions()
	{
        gateway.actionDict.Clear();
        GameWorldManager gwm = GameWorldManager.instance;

        TBL_Action action = new TBL_Action();
        action.Name = "离开";
        action.ActionId = actIdFlag;
        action.ClassId = action.ActionId;
        gateway.actionDict[action.ActionId] = new Action(action, gateway, gateway);
        gateway.actionList.Add(gateway.actionDict[action.ActionId]);

        // Each travel action is named after the target scene.
        foreach (GameScene s in gwm.sceneManager.scenes.Values)
        {
            if (s == this)
            {
                continue;
            }

            TBL_Action act = new TBL_Action();
            act.Name = s.sceneName;
            act.ActionId = actIdFlag + s.sceneID;
            act.ClassId = act.ActionId;
            gateway.actionDict[act.ActionId] = new Action(act, gateway, gateway);
            gateway.actionList.Add(gateway.actionDict[act.ActionId]);
        }

        foreach (Goods g in m_goods)
		{
			g.buildActions(false);
		}
	}

	/// <summary>
	/// Adds roads (left to right) and stairs (top to bottom) to the shared Map as main paths, then
	/// places door nodes on them. Roads and stairs go first so the door probes have lines to hit.
	/// </summary>
	public void buildMap()
	{
		Map map = Map.instance;

        foreach (Road r in m_roads)
        {
            map.addMainPathByLine (r.left, r.right);    
        }

        foreach (Stair s in m_stairs)
        {
            map.addMainPathByLine (s.top, s.buttom);
        }

        // Door
        foreach (Door d in m_doors)
        {
            // The door's base is its position lowered by posOffset.y; the two probes sit half the
            // door width to either side. A door at x=10 with width 2 probes x=9 and x=11.
            Vector2 pos = d.transform.position;
            pos.y -= d.posOffset.y;
            Vector2 offsetPos = pos;
            offsetPos.x -= d.width * 0.5f;

            Vector2 retIntersection = new Vector2();
            // The probe is dropped vertically onto the path below; only on a hit is a node added
            // there, carrying the door's closed state.
            if (map.getVerticalLineIntersectionEx (offsetPos, ref retIntersection))
            {
                Map.Node node = map.addSingleNode (retIntersection, d.isClosed);
                if (node != null)
                {
                    d.leftNode = node;
                }    
            }

            // Starts again from the door position, since offsetPos was moved to the left probe.
            offsetPos = d.transform.position;
            offsetPos.y -= d.posOffset.y;
            offsetPos.x += d.width * 0.5f;

            if (map.getVerticalLineIntersectionEx (offsetPos, ref retIntersection))
            {
                Map.Node node = map.addSingleNode (retIntersection, d.isClosed);
                if (node != null)
                {
                    d.rightNode = node;
                }    
            }
        }
	}

    /// <summary>
    /// Map is a single shared instance, so this clears the map for every scene, not just this one.
    /// </summary>
    public void clearMap()
    {
        Map.instance.clear();
    }

    /// <summary>
    /// Turns parts placed as children in the Unity hierarchy into config data. It numbers their
    /// uIds 1..n in GetComponentsInChildren order, registers them, copies them into
    /// m_partsConfigData and then destroys them. A missing gateway is logged and gives false, but
    /// the rest still runs.
    /// </summary>
    public bool loadLocalData()
    {
        Awake();

        bool ret = true;

        Part[] localParts = GetComponentsInChildren<Part>();
        for (int i = 0; i < localParts.Length; i++)
        {
            Part p = localParts[i];
            p.uId = i + 1;
            _onPartLoad(p);
        }

        if (gateway == null)
        {
            ret = false;
            Debug.Log("No Gateway! :" + this.name);
        }

        // Must run before releaseScene, which destroys the parts this reads from.
        buildConfigData();
        releaseScene();

        return ret;
    }
    
    /// <summary>
    /// For each configured part whose prefab has a temp-data type, stores a fresh instance under
    /// the prefab asset name; parts sharing an asset name share one entry.
    /// </summary>
    public void buildTempData(MainGame.TempData tempData)
    {
        PrefabFactory prefabFactory = PrefabFactory.instance;

        foreach (Part.BaseData bd in m_partsConfigData)
        {
            string prefabAssetName;
            Type tempDataType;
            prefabFactory.getPartInfo(bd.partId, out prefabAssetName, out tempDataType);
            if(tempDataType == null)
            {
                continue;
            }

            tempData.datas[prefabAssetName] = Activator.CreateInstance(tempDataType);
        }
    }

    /// <summary>
    /// Replaces temp data only on parts that already have some, looked up by the part's object
    /// name. A name missing from tempData.datas makes the Dictionary indexer throw.
    /// </summary>
    public void loadTempData(MainGame.TempData tempData)
    {
        foreach (Part p in m_allParts)
        {
            if(p.tempData != null)
            {
                p.tempData = tempData.datas[p.name];
            }
        }
    }

    /// <summary>
    /// Appends, without clearing first, one BaseData per registered part; the gateway is not in
    /// m_allParts and is saved separately.
    /// </summary>
    public void buildConfigData()
    {
        foreach (Part p in m_allParts)
        {
            Part.BaseData bd = new Part.BaseData();
            p.saveData(ref bd);
            m_partsConfigData.Add(bd);
        }
    }

    /// <summary>
    /// Packs the light switches into a string such as "{2,18,30,True;{" for group 2 at 18:30
    /// switching on. Both ends use '{' and _loadExtData relies on the first and last '{'.
    /// </summary>
    private string _saveExtData()
    {
        string ret = string.Empty;

        ret = "{";

        foreach(LightManager.LightSwitch ls in m_lightManager.lightSwitches)
        {
            ret += ls.groupId.ToString() + ",";
            ret += ls.hour.ToString() + ",";
            ret += ls.minute.ToString() + ",";
            ret += ls.turnOn.ToString() + ";";
        }
        
        ret += "{";

        return ret;
    }

    /// <summary>
    /// Reads the text between the first and last '{'. Without any '{', startPos is 0 and endPos is
    /// -1, so the existing switches are kept. Entries without exactly 4 fields are skipped with a
    /// warning. A number that fails to parse throws into _loadConfigData's catch.
    /// </summary>
    void _loadExtData(BinaryReader br)
    {
        string datas = br.ReadString();

        int startPos = datas.IndexOf('{') + 1;
        int endPos = datas.LastIndexOf('{');

        if (startPos > -1 && endPos > startPos)
        {
            string usefulData = datas.Substring(startPos, endPos - startPos);

            m_lightManager.lightSwitches.Clear();
            foreach (string single in usefulData.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] sections = single.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if(sections.Length != 4)
                {
                    Debug.LogWarning("Bad Ext data. SceneId:" + sceneID);
                    continue;
                }

                LightManager.LightSwitch ls = new LightManager.LightSwitch();
                ls.groupId = Convert.ToInt32(sections[0]);
                ls.hour = Convert.ToInt32(sections[1]);
                ls.minute = Convert.ToInt32(sections[2]);
                ls.turnOn = Convert.ToBoolean(sections[3]);
                m_lightManager.lightSwitches.Add(ls);
            }
        }
    }

    /// <summary>
    /// The data must begin with the "[SCEN]" tag; anything else is rejected with a warning before
    /// any field is read.
    /// </summary>
    public bool loadConfigData(string name, byte[] data)
    {
        BinaryReader br = new BinaryReader(new MemoryStream(data));
        string tag = br.ReadString();
        bool ret = false;

        if(tag == "[SCEN]")
        {
            ret = _loadConfigData(br);
        }
        else
        {
            ret = false;
            Debug.LogWarning("Bad SceneData! :" + name);
        }
        br.Close();

        return ret;
    }

    /// <summary>
    /// Writes, in order, the tag, object name, sceneID, sceneName, light string, collider size and
    /// offset, gateway, then the part count and each part. This is the exact order _loadConfigData
    /// reads. The file name is path + name + ".scene" with nothing between, so path must end with a
    /// separator.
    /// </summary>
    public void saveConfigData(string path)
    {
        FileStream fs = new FileStream(path + name + ".scene", FileMode.Create);
        BinaryWriter bw = new BinaryWriter(fs);
        try
        {
            bw.Write("[SCEN]");

            bw.Write(name);
            bw.Write(sceneID);
            bw.Write(sceneName);

            bw.Write(_saveExtData());

            bw.Write(m_bc.size.x);
            bw.Write(m_bc.size.y);
            bw.Write(m_bc.offset.x);
            bw.Write(m_bc.offset.y);

            m_gateway.saveData(bw);

            // Save top-down
            bw.Write(m_partsConfigData.Count);
            foreach (Part.BaseData bd in m_partsConfigData)
            {
                bd.save(bw);
            }
        }
        finally
        {
            bw.Close();
            fs.Close();
            fs.Dispose();
        }
    }       

    /// <summary>
    /// Reads the fields in the order saveConfigData writes them. The gateway is created from prefab
    /// id -1, then gets a part id read here before its own data. Any exception is logged and gives
    /// false, and parts read before the error stay in m_partsConfigData.
    /// </summary>
    private bool _loadConfigData(BinaryReader br)
    {
        try
        {
            name = br.ReadString();
            sceneID = br.ReadInt32();
            sceneName = br.ReadString();

            _loadExtData(br);

            Vector2 v2;
            v2.x = br.ReadSingle();
            v2.y = br.ReadSingle();
            m_bc.size = v2;

            v2.x = br.ReadSingle();
            v2.y = br.ReadSingle();
            m_bc.offset = v2;

            m_gateway = PrefabFactory.instance.createPart(-1) as Gateway;
            m_gateway.partId = br.ReadInt32();
            m_gateway.loadData(br);
            m_gateway.transform.parent = transform;

            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Part.BaseData bd = new Part.BaseData();
                bd.load(br);
                m_partsConfigData.Add(bd);
            }
        }
        catch
        {
            Debug.LogError("Bad PartsConfigData! :" + name);
            return false;
        }  
       
        return true;
    }

    /// <summary>
    /// Parents the part under the scene and files it in the list for its type. It first loads the
    /// config record when one is given; bd is null when the part comes from the hierarchy. The
    /// gateway returns early and is never added to m_allParts, while a type not handled here still
    /// goes into m_allParts.
    /// </summary>
    private void _onPartLoad(Part part, Part.BaseData bd = null)
    {
        part.transform.parent = transform;

        switch (part.type)
        {
            case Part.Type.ROAD:
                Road r = part as Road;
                if (bd != null)
                {
                    r.loadData(bd);
                }
				m_roads.Add(r);
                break;

            case Part.Type.STAIR:
                Stair s = part as Stair;
                if (bd != null)
                {
                    s.loadData(bd);
                }
				m_stairs.Add(s);
                break;

            case Part.Type.DOOR:
                Door d = part as Door;
                if (bd != null)
                {
                    d.loadData(bd);
                }
                m_doors.Add(d);
                break;

            case Part.Type.CHARACTER:
                Player c = part as Player;
                if (bd != null)
                {
                    c.loadData(bd);
                }
                m_characters.Add(c);
                break;

            case Part.Type.GOODS:
                Goods g = part as Goods;
                if (bd != null)
                {
                    g.loadData(bd);
                }
                m_goods.Add(g);
                break;

            case Part.Type.PLACE:
                Place p = part as Place;
                if (bd != null)
                {
                    p.loadData(bd);
                }
                m_places.Add(p);
                break;

            case Part.Type.GATE:
                Gate gt = part as Gate;
                if (bd != null)
                {
                    gt.loadData(bd);
                }
                m_gates.Add(gt);
                break;

            case Part.Type.GATEWAY:
                m_gateway = part as Gateway;
                if (bd != null)
                {
                    m_gateway.loadData(bd);
                }
                return;

            case Part.Type.BACKGROUND:
                Background bkg = part as Background;
                if (bd != null)
                {
                    bkg.loadData(bd);
                }
                m_bkgs.Add(bkg);
                break;
        }

        m_allParts.Add(part);
    }

    /// <summary>
    /// Creates an entry for a goods only when it has a use condition, durable life data, a changed
    /// action list or items in its pack. Fields for the other aspects stay 0 or null, so xml_save
    /// writes at least one child element per goods.
    /// </summary>
    private void _buildGoodsExSaveData()
    {
        m_goodsExSaveData.Clear();
        GoodsExSaveData _goodsExSaveData = null;
        foreach(Goods g in m_goods)
        {
            if(g.useCondition != 0)
            {
                // The first block that applies for a goods creates its entry and points
                // _goodsExSaveData at it; later blocks for the same goods reuse that reference.
                if(!m_goodsExSaveData.ContainsKey(g.uId))
                {
                    m_goodsExSaveData[g.uId] = new GoodsExSaveData();
                    _goodsExSaveData = m_goodsExSaveData[g.uId];
                }
                _goodsExSaveData.condition = g.useCondition;
            }
            if(g.lifeData.type == LifeData.LifeType.Durables)
            {
                if(!m_goodsExSaveData.ContainsKey(g.uId))
                {
                    m_goodsExSaveData[g.uId] = new GoodsExSaveData();
                    _goodsExSaveData = m_goodsExSaveData[g.uId];
                }
                _goodsExSaveData.lifeData = new LifeSaveData();
                _goodsExSaveData.lifeData.durability = g.durability;
                _goodsExSaveData.lifeData.lifeTime = g.lifeTime;
            }
            if(g.actListChanged)
            {
                if(!m_goodsExSaveData.ContainsKey(g.uId))
                {
                    m_goodsExSaveData[g.uId] = new GoodsExSaveData();
                    _goodsExSaveData = m_goodsExSaveData[g.uId];
                }
                _goodsExSaveData.actIdList = new List<int>();
                _goodsExSaveData.actIdList.AddRange(g.actionIDList);
            }
            if(g.goodsPack.itemList.Count > 0)
            {
                if(!m_goodsExSaveData.ContainsKey(g.uId))
                {
                    m_goodsExSaveData[g.uId] = new GoodsExSaveData();
                    _goodsExSaveData = m_goodsExSaveData[g.uId];
                }
                _goodsExSaveData.itemsData = new List<GoodsPack.ItemLifeSaveData>();
                foreach(ItemGoods ig in g.goodsPack.itemList)
                {
                    GoodsPack.ItemLifeSaveData bufData = new GoodsPack.ItemLifeSaveData();
                    bufData.itemId = ig.itemId;
                    bufData.itemName = ig.itemName;
                    bufData.count = ig.count;
                    bufData.durability = ig.durability;
                    bufData.lifeTime = ig.lifeTime;

                    _goodsExSaveData.itemsData.Add(bufData);
                }
            }
        }    
    }

    /// <summary>
    /// Writes three elements in a fixed order, sceneLightData, scenePackData and goodsExData, which
    /// xml_load reads by position rather than by name. Numbers use ToString and Convert with the
    /// current culture on both sides.
    /// </summary>
    public void xml_save(XmlTextWriter xWriter)
    {
        xWriter.WriteStartElement("sceneLightData");
        xWriter.WriteAttributeString("groups", m_lightManager.powerOnLightData);
        xWriter.WriteEndElement();

        xWriter.WriteStartElement("scenePackData");
        xWriter.WriteAttributeString("num", goodsPack.itemList.Count.ToString());
        foreach (ItemGoods ig in goodsPack.itemList)
        {
            xWriter.WriteStartElement("item");
            xWriter.WriteAttributeString("id", ig.itemData.ItemId.ToString());
            xWriter.WriteAttributeString("name", ig.itemName);
            xWriter.WriteAttributeString("count", ig.count.ToString());
            xWriter.WriteAttributeString("durability", ig.durability.ToString());
            xWriter.WriteAttributeString("lifeTime", ig.lifeTime.ToString());

            Vector3 pos = ig.transform.localPosition;
            xWriter.WriteAttributeString("x",pos.x.ToString());
            xWriter.WriteAttributeString("y",pos.y.ToString());
            xWriter.WriteAttributeString("z",pos.z.ToString());

            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();

        // Rebuilt here so the saved extra data reflects the goods as they are at save time.
        _buildGoodsExSaveData();

        xWriter.WriteStartElement("goodsExData");
        xWriter.WriteAttributeString("num", m_goodsExSaveData.Count.ToString());
        foreach(int key in m_goodsExSaveData.Keys)
        {
            xWriter.WriteStartElement("goods");
            xWriter.WriteAttributeString("uId", key.ToString());
            GoodsExSaveData baseData = m_goodsExSaveData[key];
            if(baseData.condition != 0)
            {
                xWriter.WriteStartElement("condition");            
                    xWriter.WriteAttributeString("id", baseData.condition.ToString());
                xWriter.WriteEndElement();
            }
            if(baseData.lifeData != null)
            {
                xWriter.WriteStartElement("lifeData");
                    xWriter.WriteAttributeString("durability", baseData.lifeData.durability.ToString());
                    xWriter.WriteAttributeString("lifeTime", baseData.lifeData.lifeTime.ToString());
                xWriter.WriteEndElement();
            }
            if(baseData.actIdList != null)
            {
                xWriter.WriteStartElement("actIdList");
                xWriter.WriteAttributeString("num", baseData.actIdList.Count.ToString());
                foreach(int actId in baseData.actIdList)
                {
                    xWriter.WriteStartElement("action");
                    xWriter.WriteAttributeString("id", actId.ToString());
                    xWriter.WriteEndElement();
                }
                xWriter.WriteEndElement();
            }
            if(baseData.itemsData != null)
            {
                xWriter.WriteStartElement("itemData");
                xWriter.WriteAttributeString("num", baseData.itemsData.Count.ToString());
                foreach(GoodsPack.ItemLifeSaveData itemLife in baseData.itemsData)
                {
                    xWriter.WriteStartElement("item");
                    xWriter.WriteAttributeString("id", itemLife.itemId.ToString());
                    xWriter.WriteAttributeString("name", itemLife.itemName);
                    xWriter.WriteAttributeString("count", itemLife.count.ToString());
                    xWriter.WriteAttributeString("durability", itemLife.durability.ToString());
                    xWriter.WriteAttributeString("lifeTime", itemLife.lifeTime.ToString());  
                    xWriter.WriteEndElement();                  
                }
                xWriter.WriteEndElement();
            }
            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();
    }

    /// <summary>
    /// Walks the XML by position: each do/while skips text and whitespace until the next element
    /// start. The first element is the light data, the second holds num scene items and the third
    /// holds num goods entries. Results go into the buffers buildScene applies later.
    /// </summary>
    public void xml_load(XmlReader xReader)
    {
        do
        {
            xReader.Read();
        }
        while(xReader.NodeType != XmlNodeType.Element);

        m_powerOnLightData = xReader.GetAttribute("groups");

        do
        {
            xReader.Read();
        }
        while(xReader.NodeType != XmlNodeType.Element);

        int num = Convert.ToInt32(xReader.GetAttribute("num"));
        for(int i=0;i<num;i++)
        {
            do
            {
                xReader.Read();
            }while(xReader.NodeType != XmlNodeType.Element);

            ScenePackSaveData saveData = new ScenePackSaveData();
            saveData.lifeData.itemId = Convert.ToInt32(xReader.GetAttribute("id"));
            saveData.lifeData.itemName = xReader.GetAttribute("name");
            saveData.lifeData.count = Convert.ToInt32(xReader.GetAttribute("count"));
            saveData.lifeData.durability = Convert.ToSingle(xReader.GetAttribute("durability"));
            saveData.lifeData.lifeTime = Convert.ToSingle(xReader.GetAttribute("lifeTime"));

            saveData.pos.x = Convert.ToSingle(xReader.GetAttribute("x"));
            saveData.pos.y = Convert.ToSingle(xReader.GetAttribute("y"));
            saveData.pos.z = Convert.ToSingle(xReader.GetAttribute("z"));

            m_scenePackSaveData.Add(saveData);
        }

        do
        {
            xReader.Read();
        }while(xReader.NodeType != XmlNodeType.Element);

        num = Convert.ToInt32(xReader.GetAttribute("num"));
        for(int i=0;i<num;i++)
        {
            do
            {
                xReader.Read();
            }while(xReader.NodeType != XmlNodeType.Element);

            int uId = Convert.ToInt32(xReader.GetAttribute("uId"));
            // A repeated uId replaces the earlier entry.
            m_goodsExSaveData[uId] = new GoodsExSaveData();
            GoodsExSaveData gesd = m_goodsExSaveData[uId];

            // Reads child elements until the closing goods tag. Each goods element written by
            // xml_save has at least one child, so it has a separate end tag to stop on. Closing
            // tags of children such as actIdList are skipped.
            while (true)
            {
                do
                {
                    xReader.Read();
                } while (xReader.NodeType != XmlNodeType.Element
                        && xReader.NodeType != XmlNodeType.EndElement);

                if (xReader.NodeType == XmlNodeType.EndElement)
                {
                    if (xReader.Name == "goods")
                    {
                        break;
                    }
                    continue;
                }

                switch (xReader.Name)
                {
                    case "condition":
                        gesd.condition = Convert.ToInt32(xReader.GetAttribute("id"));
                        break;
                    case "lifeData":
                        gesd.lifeData = new LifeSaveData();
                        gesd.lifeData.durability = Convert.ToSingle(xReader.GetAttribute("durability"));
                        gesd.lifeData.lifeTime = Convert.ToSingle(xReader.GetAttribute("lifeTime"));
                        break;
                    case "actIdList":
                        gesd.actIdList = new List<int>();
                        int actNum = Convert.ToInt32(xReader.GetAttribute("num"));
                        // Reads exactly num action elements, matching the count attribute xml_save
                        // writes.
                        for (int j = 0; j < actNum; j++)
                        {
                            do
                            {
                                xReader.Read();
                            } while (xReader.NodeType != XmlNodeType.Element);

                            int actId = Convert.ToInt32(xReader.GetAttribute("id"));
                            gesd.actIdList.Add(actId);
                        }
                        break;
                    case "itemData":
                        gesd.itemsData = new List<GoodsPack.ItemLifeSaveData>();
                        int itemNum = Convert.ToInt32(xReader.GetAttribute("num"));
                        for (int j = 0; j < itemNum; j++)
                        {
                            do
                            {
                                xReader.Read();
                            } while (xReader.NodeType != XmlNodeType.Element);

                            GoodsPack.ItemLifeSaveData ilsd = new GoodsPack.ItemLifeSaveData();
                            ilsd.itemId = Convert.ToInt32(xReader.GetAttribute("id"));
                            ilsd.itemName = xReader.GetAttribute("name");
                            ilsd.count = Convert.ToInt32(xReader.GetAttribute("count"));
                            ilsd.durability = Convert.ToSingle(xReader.GetAttribute("durability"));
                            ilsd.lifeTime = Convert.ToSingle(xReader.GetAttribute("lifeTime"));

                            gesd.itemsData.Add(ilsd);
                        }
                        break;
                    default:
                        break;
                }
            }
        }        
    }

    /// <summary>
    /// Pairs an Npc with an action id.
    /// </summary>
    public class WaitEvent
    {
        private Npc npc;
        private int actId;

        public WaitEvent(Npc n, int act)
        {
            npc = n;
            actId = act;
        }
    }

    #region implementation of ILogicObject
    /// <summary>
    /// Label used for the logic index node created for this scene.
    /// </summary>
    public string titleName
    {
        get
        {
            return "场景";
        }
    }
    public IndexNode<ILogicObject> createIndexNode()
    {
        return new IndexNode<ILogicObject>(titleName, this);
    }
    /// <summary>
    /// Each condition casts its target to GameScene and checks args.index. condIsScene compares it
    /// with sceneID and the others pass it to the matching have-method.
    /// </summary>
    private static ConditionData.Condition  condIsScene = 
        new ConditionData.Condition((ILogicObject target, ValueArgs args) => 
        { 
            return ((target as GameScene).sceneID == args.index); 
        });

    private static ConditionData.Condition  condHaveGoods = 
        new ConditionData.Condition((ILogicObject target, ValueArgs args) => 
        { 
            return (target as GameScene).haveGoods(args.index);
        });

    private static ConditionData.Condition  condHaveGoodsClass = 
        new ConditionData.Condition((ILogicObject target, ValueArgs args) => 
        {
            return (target as GameScene).haveGoodsWithClass(args.index);
        });

    private static ConditionData.Condition  condHaveAction = 
        new ConditionData.Condition((ILogicObject target, ValueArgs args) =>
        {
            return (target as GameScene).haveAction(args.index);
        });

    private static ConditionData.Condition  condHaveActionClass = 
        new ConditionData.Condition((ILogicObject target, ValueArgs args) => 
        {
            return (target as GameScene).haveActionWithClass(args.index);
        });
    

    /// <summary>
    /// Script functions take args.index as goods class, valueList[0] as goods index and
    /// valueList[1] as the item, condition or action id. They return true even when the called
    /// method found no goods.
    /// </summary>
    private static FunctionData.Function funcAddGoods = 
        new FunctionData.Function((ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => 
        {
            (target as GameScene).createTempGoods(args.index, (int)args.valueList[0], (int)args.valueList[1]); 
            return true; 
        }); 

    private static FunctionData.Function funcRemoveGoods = 
        new FunctionData.Function((ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => 
        {
            (target as GameScene).destroyTempGoods(args.index, (int)args.valueList[0], (int)args.valueList[1]);
            return true; 
        });

    private static FunctionData.Function funcAddGoodsCondition = 
        new FunctionData.Function((ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => 
        {
            (target as GameScene).addTempCondition(args.index, (int)args.valueList[0], (int)args.valueList[1]); 
            return true; 
        });

    private static FunctionData.Function funcRemoveGoodsCondition = 
        new FunctionData.Function((ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => 
        {
            (target as GameScene).removeTempCondition(args.index, (int)args.valueList[0], (int)args.valueList[1]); 
            return true; 
        });

    private static FunctionData.Function funcAddGoodsAction = 
        new FunctionData.Function((ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => 
        {
            (target as GameScene).addAction(args.index, (int)args.valueList[0], (int)args.valueList[1]); 
            return true; 
        });

    private static FunctionData.Function funcRemoveGoodsAction = 
        new FunctionData.Function((ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => 
        {
            (target as GameScene).removeAction(args.index, (int)args.valueList[0], (int)args.valueList[1]); 
            return true; 
        });

    /// <summary>
    /// Static, so every scene shares these tables. The text templates' [0] markers line up with the
    /// single input type listed before each one.
    /// </summary>
    public static Dictionary<string, ConditionData> _condDict = new Dictionary<string, ConditionData>()
    {
        {
            NAME_COND_ID,
            new ConditionData(
                NAME_COND_ID,
                ValueArgs.Type.Index, 
                new List<ArgsInputType>{ArgsInputType.Scene}, 
                condIsScene,
                string.Empty,
                false
            )
        },
        {
            NAME_COND_HaveGoods, 
            new ConditionData(
                NAME_COND_HaveGoods, 
                ValueArgs.Type.Index, 
                new List<ArgsInputType>{ArgsInputType.Goods}, 
                condHaveGoods,
                string.Empty,
                false
            )
        },
        {
            NAME_COND_HaveGoodsClass, 
            new ConditionData(
                NAME_COND_HaveGoodsClass, 
                ValueArgs.Type.Index, 
                new List<ArgsInputType>{ArgsInputType.GoodsClass}, 
                condHaveGoodsClass,
                "拥有[0]类物品",
                false
            )
        }
        ,
        {
            NAME_COND_HaveAction, 
            new ConditionData(
                NAME_COND_HaveAction, 
                ValueArgs.Type.Index, 
                new List<ArgsInputType>{ArgsInputType.Action}, 
                condHaveAction,
                string.Empty,
                false
            )
        }
        ,
        {
            NAME_COND_HaveActionClass, 
            new ConditionData(
                NAME_COND_HaveActionClass, 
                ValueArgs.Type.Index, 
                new List<ArgsInputType>{ArgsInputType.ActionClass}, 
                condHaveActionClass,
                "拥有[0]类行为",
                false
            )
        }       
        
    };
    /// <summary>
    /// Each entry lists three input types, goods class, goods index and the target id, in the order
    /// the functions above read them from ValueArgs.
    /// </summary>
    public static Dictionary<string, FunctionData> _funcDict = new Dictionary<string, FunctionData>()
    {
        {
            NAME_FUNC_AddGoods, 
            new FunctionData(
                NAME_FUNC_AddGoods, 
                ValueArgs.Type.IndexValueArray, 
                new List<ArgsInputType>{
                    ArgsInputType.GoodsClass, 
                    ArgsInputType.GoodsIndex, 
                    ArgsInputType.Item}, 
                funcAddGoods,
                "物件([0])([1])添加道具[2]",
                false
            )
        },
        {
            NAME_FUNC_RemoveGoods, 
            new FunctionData(
                NAME_FUNC_RemoveGoods, 
                ValueArgs.Type.IndexValueArray, 
                new List<ArgsInputType>{
                    ArgsInputType.GoodsClass, 
                    ArgsInputType.GoodsIndex, 
                    ArgsInputType.Item}, 
                funcRemoveGoods,
                "物件([0])([1])移除道具[2]",
                false
            )
        },
        {
            NAME_FUNC_AddGoodsCondition, 
            new FunctionData(
                NAME_FUNC_AddGoodsCondition, 
                ValueArgs.Type.IndexValueArray, 
                new List<ArgsInputType>{
                    ArgsInputType.GoodsClass, 
                    ArgsInputType.GoodsIndex, 
                    ArgsInputType.Condition}, 
                funcAddGoodsCondition,
                "物件([0])([1])添加条件[2]",
                false
                )
        },
        {
            NAME_FUNC_RemoveGoodsCondition, 
            new FunctionData(
                NAME_FUNC_RemoveGoodsCondition, 
                ValueArgs.Type.IndexValueArray, 
                new List<ArgsInputType>{
                    ArgsInputType.GoodsClass, 
                    ArgsInputType.GoodsIndex, 
                    ArgsInputType.Condition}, 
                funcRemoveGoodsCondition,
                "物件([0])([1])移除条件[2]",
                false
            )
        },
        {
            NAME_FUNC_AddGoodsAction, 
            new FunctionData(
                NAME_FUNC_AddGoodsAction, 
                ValueArgs.Type.IndexValueArray, 
                new List<ArgsInputType>{
                    ArgsInputType.GoodsClass, 
                    ArgsInputType.GoodsIndex, 
                    ArgsInputType.Action}, 
                funcAddGoodsAction,
                "物件([0])([1])添加行为[2]",
                false
            )
        },
        {
            NAME_FUNC_RemoveGoodsAction, 
            new FunctionData(
                NAME_FUNC_RemoveGoodsAction, 
                ValueArgs.Type.IndexValueArray, 
                new List<ArgsInputType>{
                    ArgsInputType.GoodsClass, 
                    ArgsInputType.GoodsIndex, 
                    ArgsInputType.Action}, 
                funcRemoveGoodsAction,
                "物件([0])([1])移除行为[2]",
                false
            )
        }
    };

    /// <summary>
    /// Every scene instance returns the same static dictionaries.
    /// </summary>
    public Dictionary<string, ConditionData> conditionDict 
    {
        get { return _condDict; }
    }
    public Dictionary<string, FunctionData> functionDict
    {
        get { return _funcDict; }
    }  
    #endregion

    #region implementation of IGoodsPackOwner
    /// <summary>
    /// Explicit interface member that returns the scene's own Transform, which the pack uses as the
    /// owner's transform.
    /// </summary>
    Transform IGoodsPackOwner.transform
    {
        get { return transform; }
    }
    #endregion
}
