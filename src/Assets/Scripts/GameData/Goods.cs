/*
 * Models a usable scene object ("goods") that characters book a place on, walk to, enter and
 * leave, and whose actions they then perform. A goods can stand alone or act as a manager: items
 * added to its pack and goods with a manager set count as members, and calls for places, actions
 * and notifications on a member go to the manager. bookPlace picks a free place or the shared wait
 * place, enter claims it and plays the begin animation, and _onUserEnter then offers the actions.
 * leave plays the end animation and _onUserLeave frees the place, then tells waiting characters.
 * Durability and lifetime come from LifeData, and placement data is saved to and loaded from a
 * delimited tag string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A goods holds its own places, a list of member goods, and action collections. When m_manager is
/// set, most queries and calls go to that manager, so a group of goods shares one set of users,
/// bookings and actions.
/// </summary>
[AddComponentMenu("场景/可使用物件")]
public class Goods : Part,IGoodsPackOwner
{
    /// <summary>
    /// One spot a character can occupy on a goods, with a begin, process and end stage. Positions
    /// are offsets from the owning goods' world position, and _onInit mirrors them when the goods
    /// is flipped.
    /// </summary>
    [Serializable]
    public class UserPlace
    {
        /// <summary>
        /// The begin stage runs on enter, the process stage while the character is using the goods,
        /// and the end stage on leave. A Null begin or end animation skips that stage.
        /// </summary>
        public CharacterAnimator.State processAnim; //动画状态
        public Vector2 processPos;      //位置
        public Vector2 processAnimOffset;   //动画便宜
        public CharacterAnimator.State beginAnim;//动画状态
        public Vector2 beginPos;      //位置
        public Vector2 beginAnimOffset;   //动画便宜
        public CharacterAnimator.State endAnim;//动画状态
        public Vector2 endPos;      //位置
        public Vector2 endAnimOffset;   //动画便宜
        /// <summary>
        /// The character now occupying the place; null means free. It is set in enter and cleared
        /// in _onUserLeave or _clearDirtyPlace.
        /// </summary>
        [HideInInspector]
        public Character user;
        /// <summary>
        /// The goods that owns this place, set in _onInit. It decides the facing, the sorting layer
        /// and, for member places, the world position.
        /// </summary>
        [HideInInspector]
        public Goods goods;
        /// <summary>
        /// True only on a goods' wait place. enter checks it to tell a character that got the wait
        /// place apart from one that got a real place.
        /// </summary>
        [HideInInspector]
        public bool tag;
        /// <summary>
        /// Characters that booked this place but have not entered yet. They are told when the place
        /// is taken or freed, and the list is then emptied.
        /// </summary>
        [HideInInspector]
        public List<Character> bookList = new List<Character>();
    }
    /// <summary>
    /// A separate place booked with bookPlace(user, true). Its occupant is not added to m_userList,
    /// so it does not count against haveEmptyPlace, but it does switch the light on in update.
    /// </summary>
    [Serializable]
    public class SpecialPlace
    {
        public bool unmanned;
        public UserPlace userPlace;
        /// <summary>
        /// Stored in and restored from the tag string by _onSave and _onLoad under the '#'
        /// delimiters.
        /// </summary>
        public int userId;
        public bool useFacingRight = true;
    }
    /// <summary>
    /// Picks which extension component _onInit adds. SellShop and Trash goods also keep their pack
    /// items out of the member list.
    /// </summary>
    public enum StoreType
    {
        Null = 0,
        /// <summary>
        /// 储物
        /// </summary>
        Storage = 1,
        /// <summary>
        /// 商店
        /// </summary>
        Shop = 2,
        /// <summary>
        /// 售货点
        /// </summary>
        SellShop = 3,
        /// <summary>
        /// 垃圾桶
        /// </summary>
        Trash = 4,
    }

    #region action event
    /// <summary>
    /// Raised from onActionStart and onActionStop for every action that runs on this goods.
    /// </summary>
    public delegate void onActionStartDel(Action act, Character user);
    public event onActionStartDel   onActStartEvent;
    public delegate void onActionEndedDel(Action act, Character user);
    public event onActionEndedDel  onActEndedEvent;
    #endregion

    #region system event
    /// <summary>
    /// onEnterEvent fires only once an entered user has at least one usable action. A subscribed
    /// onLeaveEvent replaces the rest of _onUserLeave.
    /// </summary>
    public delegate void onEnterDel(Character user);
    public event onEnterDel onEnterEvent;
    public delegate void onLeaveDel(Character user);
    public event onLeaveDel onLeaveEvent;
    public delegate void onGameTimeUpdateDel(float gameDeltaTime);
    public event onGameTimeUpdateDel onGameTimeUpdateEvent;
    public delegate void onMinuteChangedDel(float addMinute);
    public event onMinuteChangedDel  onMinuteChangedEvent;
    #endregion
    /// <summary>
    /// onAddItemEvent is not raised while save data is loading. onRemoveEvent is raised before the
    /// item's manager is cleared.
    /// </summary>
    public delegate void onAddItemDel(ItemGoods item);
    public event onAddItemDel onAddItemEvent;
    public delegate void onRemoveItemDel(ItemGoods item);
    public event onRemoveItemDel onRemoveEvent;

    public int classID;
    public int level;
    public int cost;
    public bool userPackActionEnabled;
    /// <summary>
    /// A condition id that players must pass in enter. setUseCondition also stops players already
    /// using the goods who fail a new condition.
    /// </summary>
    public int useCondition;
    /// <summary>
    /// Text said when a character can't use the goods, indexed by the integer value of the current
    /// language. With too few entries nothing is said.
    /// </summary>
    public List<string> noActDesc;
    public List<string> damagedDesc;
    /// <summary>
    /// Table ids of this goods' own actions. buildActions turns these, plus each member's ids, into
    /// Action objects. The list is also saved and loaded under the '&amp;' delimiters.
    /// </summary>
    public List<int> actionIDList;
    /// <summary>
    /// When not empty, this replaces the table name of action id 2 while actions are built.
    /// </summary>
    public string speciaActName;
    public string speciaBtnName;
    public StoreType storeType;
    public bool useSitFront = true;
    public bool useFacingRight = true;
    public bool packActionEnabled = true;
    /// <summary>
    /// The goods' own places, searched in order before members' places. For a manager, placeNum
    /// also adds all member places.
    /// </summary>
    public List<UserPlace> userPlaceList = new List<UserPlace>();
    public LifeData lifeData = new LifeData();
    public LifeDataRestorer lifeDataRestorer = new LifeDataRestorer();
    public SpecialPlace speciaPlace = new SpecialPlace();
    /// <summary>
    /// isManager, groupId and index are read and written only by the tag string here.
    /// </summary>
    public bool isManager;
    public int groupId;
    public int index;
    //-----pack
    public GoodsPack goodsPack = new GoodsPack();
    //----own
    public List<int> ownerIdList = new List<int>();
    //----init
    public List<int> itemIdList = new List<int>();
    // member
    protected List<Goods> m_memberList = new List<Goods>();
    /// <summary>
    /// Set on members and on pack items (onAddItem). Null on a standalone goods or a manager.
    /// </summary>
    protected Goods m_manager;
    //----dynamic

    protected List<Character> m_userList = new List<Character>();
    protected List<Goods> m_dynamicMemberList = new List<Goods>();
    /// <summary>
    /// Shared fallback place whose tag is set in _onInit. bookPlace returns it with the goods' own
    /// position when every real place is taken.
    /// </summary>
    protected UserPlace m_waitPlace = new UserPlace();
    //----EditData
    private string memberTag;

    /// <summary>
    /// Filled by buildActions on the managing goods only, since buildActions on a member forwards
    /// to the manager. The public properties below return the manager's copies for members.
    /// </summary>
    protected List<Action> m_actionList = new List<Action>();
    protected Dictionary<int, Action> m_actionDict = new Dictionary<int, Action>();
    protected List<int> m_actionClassIdList = new List<int>();
    protected Dictionary<int, List<Action>> m_userPrivateActionDict = new Dictionary<int, List<Action>>();

    /// <summary>
    /// Sets the part type and fixed part id for every goods.
    /// </summary>
    public Goods()
    {
        m_type = Part.Type.GOODS;
        partId = 20000;
    }

    /// <summary>
    /// Returns the manager's dictionary when there is one, so lookups through this property see the
    /// whole group's actions.
    /// </summary>
    public Dictionary<int, Action> actionDict
    {
        get { return (m_manager == null ? m_actionDict : m_manager.m_actionDict); }
    }

    public List<Action> actionList
    {
        get { return (m_manager == null ? m_actionList : m_manager.m_actionList); }
    }

    public List<int> actionClassList
    {
        get { return (m_manager == null ? m_actionClassIdList : m_manager.m_actionClassIdList); }
    }

    private AudioPlayer m_audioPlayer;

    public Goods manager
    {
        get { return m_manager; }
        set { m_manager = value; }
    }

    /// <summary>
    /// Walks from this object up through its parents and returns the first GameScene found. Null if
    /// none has one.
    /// </summary>
    public override GameScene locatedScene
    {
        get
        {
            for (GameObject go = gameObject; go != null; go = (go.transform.parent == null ? null : go.transform.parent.gameObject))
            {
                GameScene scene = go.GetComponent<GameScene>();
                if (scene != null) { return scene; }
            }
            return null;
        }
    }

    /// <summary>
    /// Adds 0.001 per user on this goods to its layer depth, so characters sharing it stack apart.
    /// Example: layerZ 1.0 with two users gives 1.002.
    /// </summary>
    public void setCharacterSortingLayer(Character character, bool sitFront)
    {
        character.setLayer(layerZ + (m_userList.Count * 0.001f), sitFront);
    }

    public void resetCharacterSortingLayer(Character character)
    {
        character.resetLayer();
    }

    /// <summary>
    /// For a member this is the manager's answer. Otherwise it compares all places, own and
    /// members', with the users counted. Example: 2 own places, members with 1 and 3 places, 5
    /// users gives 6 &gt; 5, true.
    /// </summary>
    public override bool haveEmptyPlace
    {
        get
        {
            if (m_manager != null) { return m_manager.haveEmptyPlace; }
            return placeNum > m_userList.Count;
        }
    }
    /// <summary>
    /// Checks only this goods' own places, ignoring members and the manager. bookPlace uses it to
    /// decide whether a member must pass the booking to its manager.
    /// </summary>
    public bool haveLocalEmptyPlace
    {
        get
        {
            foreach (UserPlace place in userPlaceList)
            {
                if (place.user == null) { return true; }
            }
            return false;
        }
    }
    public List<Character> userList { get { return m_userList; } }
    private Light m_light;
    private float m_lightValue;

    private bool m_onMouseDown;

    /// <summary>
    /// Counts running actions. onActionStart and onActionStop raise and lower it, and it drives the
    /// light and the looping audio.
    /// </summary>
    public override bool onUsed { get { return m_onUsedCount > 0; } }
    private int m_onUsedCount;
    public int placeNum
    {
        get
        {
            int count = userPlaceList.Count;
            foreach (Goods member in m_memberList)
            {
                count += member.userPlaceList.Count;
            }
            return count;
        }
    }

    private bool m_indoorLightFlag;
    private bool m_haveLightController;
    public bool haveCharacter(Character character) { return m_userList.Contains(character); }

    /// <summary>
    /// An empty owner list admits everyone. An id of -1 admits every character except players.
    /// Otherwise the user's cId must be listed.
    /// </summary>
    public override bool permission(Character user)
    {
        if (ownerIdList.Count == 0) { return true; }
        if (ownerIdList.Contains(-1))
        {
            if (user is Player) { return false; }
            else { return true; }
        }
        return ownerIdList.Contains(user.cId);
    }
    public override bool isPublic
    {
        get { return ownerIdList.Count == 0; }
    }

    /// <summary>
    /// Returns the first own place with no user, or null. Member places are not searched.
    /// </summary>
    public UserPlace getEmptyPlace()
    {
        foreach (UserPlace place in userPlaceList)
        {
            if (place.user == null) { return place; }
        }
        return null;
    }

    public List<Goods> memberList { get { return m_memberList; } }
    public float durability { get { return lifeData.durability; } set { lifeData.durability = value; } }
    public float lifeTime { get { return lifeData.lifeTime; } set { lifeData.lifeTime = value; } }
    /// <summary>
    /// Only durables can be damaged, and only when durability and lifetime are both exactly zero.
    /// </summary>
    public bool isDamaged
    {
        get
        {
            if (lifeData.type != LifeData.LifeType.Durables) { return false; }
            if (lifeData.durability == 0 && lifeData.lifeTime == 0) { return true; }
            return false;
        }
    }

    /// <summary>
    /// Local z plus the local z of a GoodsForeground child, if any. Characters are sorted against
    /// this depth.
    /// </summary>
    public float layerZ
    {
        get
        {
            float z = transform.localPosition.z;
            GoodsForeground foreground = GetComponentInChildren<GoodsForeground>();
            if (foreground != null) { z += foreground.transform.localPosition.z; }
            return z;
        }
    }

    /// <summary>
    /// Set when addAction or removeAction changes actionIDList.
    /// </summary>
    [HideInInspector]
    public bool actListChanged;

    /// <summary>
    /// Ties LifeData to its restorer and the pack to this goods, then subscribes _onUseUp to the
    /// life data's dead event. That subscription is what makes used-up or broken goods notify their
    /// manager and users.
    /// </summary>
    private void Awake()
    {
        // -----init data
        lifeData.init();
        lifeDataRestorer.bind(lifeData);
        goodsPack.bind(this);
        goodsPack.packName = partName;
        lifeData.registerOnDeadEvent(_onUseUp);
        // Goods on the MainLight layer add the main light value to the global brightness in
        // update, dimming their own light further.
        if (gameObject.layer == LayerMask.NameToLayer("MainLight")) { m_indoorLightFlag = true; }
    }

    /// <summary>
    /// Copies the system sound-effect volume to the audio player every frame. _audioDecay sets
    /// distance volume separately.
    /// </summary>
    void Update()
    {
        if (m_audioPlayer != null)
        {
            m_audioPlayer.volumeSystemRate = GameWorldManager.instance.system.audio_SoundEffectVolume;
        }
    }

    /// <summary>
    /// Runs after loading. It caches the light and audio, fixes up place data, and adds the store
    /// extension. Place positions are flipped here once, so calling it again would flip them back.
    /// </summary>
    protected override void _onInit()
    {
        m_light = transform.GetComponentInChildren<Light>();
        // A light with its own LightController is left to that controller: the flag marks it for
        // saving and m_light is dropped so update never toggles it.
        if (m_light != null && m_light.GetComponent<LightController>() != null)
        {
            m_haveLightController = true;
            m_light = null;
        }
        m_audioPlayer = GetComponent<AudioPlayer>();
        // The light starts off, and its set intensity is kept as the maximum that update works
        // from.
        if (m_light != null)
        {
            m_lightValue = m_light.intensity;
            m_light.gameObject.SetActive(false);
        }

        // A goods with negative x scale is mirrored, so every stage offset's x is negated.
        // Example: beginPos (0.5, 0) becomes (-0.5, 0).
        foreach (UserPlace place in userPlaceList)
        {
            place.goods = this;
            if (transform.localScale.x < 0)
            {
                place.beginPos = new Vector2(place.beginPos.x * -1, place.beginPos.y);
                place.processPos = new Vector2(place.processPos.x * -1, place.processPos.y);
                place.endPos = new Vector2(place.endPos.x * -1, place.endPos.y);

                place.processAnimOffset = new Vector2(place.processAnimOffset.x * -1, place.processAnimOffset.y);
                place.beginAnimOffset = new Vector2(place.beginAnimOffset.x * -1, place.beginAnimOffset.y);
                place.endAnimOffset = new Vector2(place.endAnimOffset.x * -1, place.endAnimOffset.y);
            }
        }

        // The special place gets the same owner binding and mirroring as the normal places.
        speciaPlace.userPlace.goods = this;
        UserPlace p = speciaPlace.userPlace;
        if (transform.localScale.x < 0)
        {
            p.beginPos = new Vector2(p.beginPos.x * -1, p.beginPos.y);
            p.processPos = new Vector2(p.processPos.x * -1, p.processPos.y);
            p.endPos = new Vector2(p.endPos.x * -1, p.endPos.y);

            p.processAnimOffset = new Vector2(p.processAnimOffset.x * -1, p.processAnimOffset.y);
            p.beginAnimOffset = new Vector2(p.beginAnimOffset.x * -1, p.beginAnimOffset.y);
            p.endAnimOffset = new Vector2(p.endAnimOffset.x * -1, p.endAnimOffset.y);
        }

        m_waitPlace.goods = this;
        m_waitPlace.tag = true;
        lifeData.set(uId);
        // No store extension is added in scene-maker mode. Null adds none.
        if (!GameWorldManager.instance.SceneMakerMode)
        {
            switch (storeType)
            {
                case StoreType.Storage:
                    {
                        GoodsExt_Storage storage = gameObject.AddComponent<GoodsExt_Storage>();
                        storage.init();
                    }
                    break;
                case StoreType.Shop:
                    {
                        GoodsExt_Shop store = gameObject.AddComponent<GoodsExt_Shop>();
                        store.init();
                    }
                    break;
                case StoreType.SellShop:
                    {
                        GoodsExt_SellShop store = gameObject.AddComponent<GoodsExt_SellShop>();
                        store.init();
                    }
                    break;
                case StoreType.Trash:
                    {
                        GoodsExt_Trash trash = gameObject.AddComponent<GoodsExt_Trash>();
                        trash.init();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The light is on while any action runs or the special place is occupied. Its intensity is its
    /// set value minus the global light, floored at 0.
    /// </summary>
    public override void update(float deltaTime)
    {
        GameWorldManager gwm = GameWorldManager.instance;
        if (m_light != null)
        {
            if (onUsed || speciaPlace.userPlace.user != null)
            {
                m_light.gameObject.SetActive(true);
            }
            else
            {
                m_light.gameObject.SetActive(false);
            }
            if (m_light.isActiveAndEnabled)
            {
                float globalLightIntensity = gwm.worldLightValue;
                if (m_indoorLightFlag) { globalLightIntensity += gwm.mainLightValue; }
                // Example: set value 1.5, world light 0.4, indoor main light 0.2 gives 1.5 - 0.6 =
                // 0.9; a global value of 1.5 or more gives 0.
                m_light.intensity = (m_lightValue > globalLightIntensity ? m_lightValue - globalLightIntensity : 0);
            }
        }

        // -----audio decay
        _audioDecay();
    }

    /// <summary>
    /// Ages the life data first, so a dead event and _onUseUp can fire before the pack and
    /// listeners see this tick.
    /// </summary>
    public void onGameTimeUpdate(float gameDeltaTime)
    {
        //---- check off_time;
        lifeData.update(gameDeltaTime);
        goodsPack.onGameTimeUpdate(gameDeltaTime);
        if (onGameTimeUpdateEvent != null) { onGameTimeUpdateEvent(gameDeltaTime); }
    }

    public void onMinuteChanged(int addMinute)
    {
        lifeDataRestorer.onMinuteChanged(addMinute);
        if (onMinuteChangedEvent != null) { onMinuteChangedEvent(addMinute); }
    }

    /// <summary>
    /// Called on the manager, or on the goods itself when it has no manager. Items go to their
    /// pack. Other goods leave the member list, actions are rebuilt without them, and every user is
    /// told.
    /// </summary>
    public void onMemberGoodsUseUp(Goods gd)
    {
        if (gd is ItemGoods)
        {
            ItemGoods item = gd as ItemGoods;
            item.ownerPack.onItemUseUp(item);
        }
        else
        {
            m_memberList.Remove(gd);
            buildActions(true);
            // Iterating from the end lets a callback remove the current user from m_userList
            // without skipping anyone.
            for (int i = m_userList.Count - 1; i >= 0; --i)
            {
                m_userList[i].onGoodsUseUp(gd);
            }
        }
    }
    /// <summary>
    /// Like onMemberGoodsUseUp, but the goods stays a member and actions are not rebuilt.
    /// </summary>
    public void onMemberGoodsDamaged(Goods gd)
    {
        if (gd is ItemGoods)
        {
            ItemGoods item = gd as ItemGoods;
            item.ownerPack.onItemDamaged(item);
        }
        else
        {
            for (int i = m_userList.Count - 1; i >= 0; --i)
            {
                m_userList[i].onGoodsDamaged(gd);
            }
        }
    }

    /// <summary>
    /// Forwards a pack item's use-up to every current user, newest first.
    /// </summary>
    public void onPackItemGoodsUseUp(ItemGoods gd)
    {
        for (int i = m_userList.Count - 1; i >= 0; --i)
        {
            m_userList[i].onPackItemGoodsUseUp(gd);
        }
    }
    public void onPackItemGoodsDamaged(ItemGoods gd)
    {
        for (int i = m_userList.Count - 1; i >= 0; --i)
        {
            m_userList[i].onPackItemGoodsDamaged(gd);
        }
    }

    /// <summary>
    /// Runs from the life data's dead event. Consumables notify then destroy the object. Durables
    /// only notify, since isDamaged then reports the break.
    /// </summary>
    private void _onUseUp(LifeData ld)
    {
        if (ld.type == LifeData.LifeType.Consumables)
        {
            if (m_manager != null)
            {
                m_manager.onMemberGoodsUseUp(this);
            }
            else
            {
                onMemberGoodsUseUp(this);
            }

            Destroy(gameObject);
        }
        else if (ld.type == LifeData.LifeType.Durables)
        {
            if (m_manager != null)
            {
                m_manager.onMemberGoodsDamaged(this);
            }
            else
            {
                onMemberGoodsDamaged(this);
            }
        }
    }

    /// <summary>
    /// Every added item takes this goods as manager. It joins the members, and gets its actions
    /// merged, only when pack actions are on and this is not a sell shop or trash.
    /// </summary>
    public void onAddItem(ItemGoods item, bool isLoadData)
    {
        item.manager = this;
        if (packActionEnabled && storeType != StoreType.SellShop &&
            storeType != StoreType.Trash)
        {
            memberList.Add(item);
            buildActions(true);
        }

        // isLoadData suppresses the event, so listeners react only to items added during play.
        if (onAddItemEvent != null && isLoadData == false) { onAddItemEvent(item); }
    }

    /// <summary>
    /// Mirrors onAddItem: sell shops and trash never added the item as a member, so there is
    /// nothing to remove or rebuild.
    /// </summary>
    public void onRemoveItem(ItemGoods item)
    {
        if (onRemoveEvent != null) { onRemoveEvent(item); }
        item.manager = null;
        if (storeType != StoreType.SellShop &&
            storeType != StoreType.Trash)
        {
            memberList.Remove(item);
            buildActions(true);
        }
    }

    /// <summary>
    /// Only players are checked. Failing players have their current action stopped by force.
    /// </summary>
    public void setUseCondition(int conditionId)
    {
        useCondition = conditionId;
        for (int i = m_userList.Count - 1; i >= 0; --i)
        {
            if (m_userList[i] is Player)
            {
                Player player = m_userList[i] as Player;
                if (player.CheckCondition(conditionId) == false)
                {
                    player.actController.stopAction(ActionController.InterruptType.Compel);
                }
            }
        }
    }
    /// <summary>
    /// Duplicates are ignored, so actionIDList keeps each id once.
    /// </summary>
    public void addAction(int actId)
    {
        if (actionIDList.Contains(actId)) { return; }
        actListChanged = true;
        actionIDList.Add(actId);
        buildActions(true);
    }
    public void removeAction(int actId)
    {
        if (!actionIDList.Contains(actId)) { return; }
        actListChanged = true;
        actionIDList.Remove(actId);
        buildActions(true);
    }

    /// <summary>
    /// 回收，常规的没有可以取消的包裹物件可以用
    /// </summary>
    public void onClearPack()
    {
        // Unity destroys the object at the end of the frame, so the pack's item list can still be
        // enumerated here.
        foreach (ItemGoods it in goodsPack.itemList)
        {
            memberList.Remove(it);
            Destroy(it.gameObject);
        }
    }

    /// <summary>
    /// A place counts as stale when its user's current entered goods is neither this goods nor its
    /// manager. The place is then freed and waiting characters are told.
    /// </summary>
    private void _clearDirtyPlace(UserPlace pl)
    {
        // NO user, return
        if (pl.user == null) { return; }

        Goods g = manager == null ? this : manager;
        // Uses the manager when set, because enter records the manager as currentEnterGoods for
        // member places.
        if (g == pl.user.currentEnterGoods) { return; }

        Debug.Log("Clear dirty place. /uID:" + uId + ", User:" + pl.user.name);
        m_userList.Remove(pl.user);
        pl.user = null;

        notifyUserOnPlaceEmpty();
    }

    #region IInteractive
    /// <summary>
    /// Picks where the user should walk and sets user.targetPlace. The special place comes first if
    /// asked for, then own places, then member places, then the wait place. The returned world
    /// point is the begin position if the place has a begin animation, else the process position.
    /// </summary>
    public override Vector3 bookPlace(Character user, bool special = false)
    {
        // A member with no free own place passes the booking to its manager, which can search all
        // members.
        if (m_manager != null && !haveLocalEmptyPlace){return m_manager.bookPlace(user, special);}
        // Any action the user is running ends before it books somewhere new.
        user.actController.stopAction(ActionController.InterruptType.ActEnd);
        if (special)
        {
            if (speciaPlace.userPlace.bookList.Contains(user) == false)
            {
                speciaPlace.userPlace.bookList.Add(user);
            }
            user.targetPlace = speciaPlace.userPlace;
            return (Vector3)speciaPlace.userPlace.processPos + this.transform.position;
        }
        // Stale occupants are cleared before each check, so a place held by someone who has moved
        // on can be booked.
        foreach (UserPlace place in userPlaceList)
        {
            _clearDirtyPlace(place);
            if (place.user == null)
            {
                if (place.bookList.Contains(user) == false)
                {
                    place.bookList.Add(user);
                }
                user.targetPlace = place;
                return place.beginAnim == CharacterAnimator.State.Null ? (Vector3)place.processPos + this.transform.position
                    : (Vector3)place.beginPos + this.transform.position;
            }
        }
        // Member places use the member's own world position, since their offsets are relative to
        // that member.
        foreach (Goods member in m_memberList)
        {
            foreach (UserPlace place in member.userPlaceList)
            {
                _clearDirtyPlace(place);
                if (place.user == null)
                {
                    if (place.bookList.Contains(user) == false)
                    {
                        place.bookList.Add(user);
                    }
                    user.targetPlace = place;
                    return place.beginAnim == CharacterAnimator.State.Null ? (Vector3)place.processPos + member.transform.position
                        : (Vector3)place.beginPos + member.transform.position;
                }
            }
        }

        // With no free place the user waits at the goods' origin. A later enter sees the wait tag
        // and calls onGoodsEngaged instead of entering.
        if (m_waitPlace.bookList.Contains(user) == false)
        {
            m_waitPlace.bookList.Add(user);
        }
        user.targetPlace = m_waitPlace;
        return this.transform.position;
    }

    /// <summary>
    /// Runs when the user arrives. It rejects players failing the use condition, users holding the
    /// wait place, users already present, users without permission, and taken places. Otherwise it
    /// claims the place and starts the begin animation or enters directly. Returns true only when
    /// the place was claimed.
    /// </summary>
    public override bool enter(Character user, bool skipAnim = false)
    {
        if (user is Player)
        {
            Player player = user as Player;
            if (player.CheckCondition(useCondition) == false)
            {
                _onNoActDesc(user);
                return false;
            }
        }

        // A user holding the wait place never enters here. With no actions at all it just hears
        // the no-action text.
        if (user.targetPlace.tag)
        {
            if (actionIDList.Count == 0)
            {
                _onNoActDesc(user);
                return false;
            }
            user.onGoodsEngaged(this);
            return false;
        }

        // Checked after the wait-place test, so each member handles its own wait place but a real
        // entry goes through the manager's user list.
        if (m_manager != null) { return m_manager.enter(user, skipAnim); }

        // Already a user: the booking is dropped and nothing else changes.
        if (m_userList.Contains(user)) { user.cancelBook(); return false; }
        if (!permission(user)) { _onNoActDesc(user); user.cancelBook(); return false; }
        // The place was claimed by someone else since booking.
        if (user.targetPlace.user != null) { user.onGoodsEngaged(this); return false; }

        UserPlace place = user.targetPlace;
        bool rightFace = speciaPlace.useFacingRight;
        // The special place's occupant is kept off m_userList, so it does not use up capacity in
        // haveEmptyPlace.
        if (place != speciaPlace.userPlace) { m_userList.Add(user); rightFace = place.goods.useFacingRight; }
        place.bookList.Remove(user);
        place.user = user;
        user.currentEnterGoods = this;
        place.goods.setCharacterSortingLayer(user, place.goods.useSitFront);

        // With no begin animation, or skipAnim set, the user enters at once. Otherwise
        // _onActBeginAnimEnded finishes the entry.
        if (user.targetPlace.beginAnim == CharacterAnimator.State.Null || skipAnim)
        {
            _onUserEnter(user);
        }
        else
        {
            user.animator.registerOnAnimEnded(_onActBeginAnimEnded);
            // On a mirrored goods the facing flag is inverted so the character still faces the
            // goods.
            user.playAnim(place.beginAnim, place.beginAnimOffset, place.goods.transform.localScale.x < 0 ? !rightFace : rightFace);
        }

        // Other characters that booked this place are told it is now taken.
        notifyUserOnPlaceEngaged(place);
        return true;
    }
    /// <summary>
    /// Goes to the manager, which holds the user list. The begin-animation callback is released
    /// first, so leaving during the begin animation doesn't run _onUserEnter later.
    /// </summary>
    public override void leave(Character user)
    {
        if (m_manager != null) { m_manager.leave(user); return; }

        user.animator.releaseOnAnimEnded(_onActBeginAnimEnded);
        UserPlace place = findPlace(user);
        if (place != null)
        {
            bool rightFace = speciaPlace.useFacingRight;
            if (place != speciaPlace.userPlace) { rightFace = place.goods.useFacingRight; }
            if (place.endAnim == CharacterAnimator.State.Null)
            {
                _onUserLeave(user);
            }
            else
            {
                user.animator.registerOnAnimEnded(_onActEndAnimEnded);
                user.playAnim(place.endAnim, place.endAnimOffset, place.goods.transform.localScale.x < 0 ? !rightFace : rightFace);
            }
        }
        else
        {
            // A user with no place here is only logged, and nothing is released.
            Debug.LogError("on Leave :" + user.name);
        }
    }
    #endregion
    /// <summary>
    /// Searches own places, then member places, then the special place. A member always asks its
    /// manager.
    /// </summary>
    public UserPlace findPlace(Character user)
    {
        if (m_manager != null) { return m_manager.findPlace(user); }
        foreach (UserPlace place in userPlaceList)
        {
            if (place.user == user) { return place; }
        }
        foreach (Goods member in m_memberList)
        {
            foreach (UserPlace place in member.userPlaceList)
            {
                if (place.user == user) { return place; }
            }
        }
        if (speciaPlace.userPlace.user == user) { return speciaPlace.userPlace; }
        return null;
    }
    /// <summary>
    /// targetPlace is null if _onUserEnter already ran for this user, so the entry is never done
    /// twice.
    /// </summary>
    private void _onActBeginAnimEnded(AnimState anim, Character user)
    {
        user.animator.releaseOnAnimEnded(_onActBeginAnimEnded);
        if (user.targetPlace != null) { _onUserEnter(user); }
    }
    private void _onActEndAnimEnded(AnimState anim, Character user)
    {
        user.animator.releaseOnAnimEnded(_onActEndAnimEnded);
        _onUserLeave(user);
    }

    // ---- goods event
    protected void _onUserEnter(Character user)
    {
        // Starts the process animation. Clearing targetPlace afterwards means later code finds the
        // user's place through findPlace.
        bool rightFace = speciaPlace.useFacingRight;
        if (user.targetPlace != speciaPlace.userPlace) { rightFace = user.targetPlace.goods.useFacingRight; }
        user.playAnim(user.targetPlace.processAnim, user.targetPlace.processAnimOffset,
            user.targetPlace.goods.transform.localScale.x < 0 ? !rightFace : rightFace, false);
        user.targetPlace = null;

        // The user needs at least one usable action from the goods (the manager's set for a
        // member). Players with pack actions enabled can also use an item action.
        bool haveActEnabled = false;
        foreach (Action act in actionDict.Values)
        {
            if (user.canAct(act))
            {
                haveActEnabled = true;
                break;
            }
        }

        if (userPackActionEnabled && (user is Player))
        {
            foreach (Action act in user.itemActs)
            {
                if (user.canAct(act))
                {
                    haveActEnabled = true;
                    break;
                }
            }
        }

        // A damaged goods sends onGoodsDamaged instead of onEnterGoods. With no usable action the
        // user gets the no-action text, stays in the place, and onEnterEvent is not raised.
        if (haveActEnabled)
        {
            if (isDamaged) { user.onGoodsDamaged(this); }
            else { user.onEnterGoods(this); }
        }
        else { _onNoActDesc(user); return; }

        if (onEnterEvent != null) { onEnterEvent(user); }
    }
    protected void _onUserLeave(Character user)
    {
        // If any leave listener is subscribed, it alone runs, and none of the release steps below
        // happen in this method.
        if (onLeaveEvent != null) { onLeaveEvent(user); return; }
        user.currentEnterGoods = null;
        user.idle();
        resetCharacterSortingLayer(user);
        m_userList.Remove(user);
        // The place is freed before notifyUserOnPlaceEmpty, so waiting characters that rebook in
        // their callbacks find it free.
        findPlace(user).user = null;
        notifyUserOnPlaceEmpty();

        user.onLeaveGoods(this);
    }
    /// <summary>
    /// Tells every current user the available actions changed. buildActions calls this after each
    /// rebuild.
    /// </summary>
    public void notifyUserOnActUpdated()
    {
        for (int i = m_userList.Count - 1; i >= 0; --i)
        {
            m_userList[i].onUsedGoodsActUpdate(this);
        }
    }

    /// <summary>
    /// The list is copied and cleared before the callbacks, so a callback that books again doesn't
    /// change the list while it is read.
    /// </summary>
    public void notifyUserOnPlaceEngaged(UserPlace place)
    {
        List<Character> chs = new List<Character>();
        chs.AddRange(place.bookList);
        place.bookList.Clear();
        foreach (Character ch in chs)
        {
            ch.onBookPlaceEngaged(this);
        }
    }
    /// <summary>
    /// Runs on the manager. It gathers everyone booked on the wait places and normal places of the
    /// manager and all members, clears those lists, then tells each character. Bookings on the
    /// special place are left alone.
    /// </summary>
    public void notifyUserOnPlaceEmpty()
    {
        if (m_manager != null) { m_manager.notifyUserOnPlaceEmpty(); return; }
        List<Character> characterList = new List<Character>();
        characterList.AddRange(m_waitPlace.bookList);
        m_waitPlace.bookList.Clear();

        foreach (UserPlace place in userPlaceList)
        {
            characterList.AddRange(place.bookList);
            place.bookList.Clear();
        }
        foreach (Goods g in m_memberList)
        {
            characterList.AddRange(g.m_waitPlace.bookList);
            g.m_waitPlace.bookList.Clear();

            foreach (UserPlace place in g.userPlaceList)
            {
                characterList.AddRange(place.bookList);
                place.bookList.Clear();
            }
        }

        foreach (Character ch in characterList)
        {
            ch.onBookPlaceEmpty(this);
        }
    }

    /// <summary>
    /// Example: language value 1 with two texts says noActDesc[1]; with one text nothing is said.
    /// </summary>
    private void _onNoActDesc(Character user)
    {
        int lang = (int)MainGame.instance.language;
        if (noActDesc.Count > lang) { user.say(noActDesc[lang]); }
    }

    /// <summary>
    /// Looks only at this object's own dictionary, not the manager's, so on a member it finds
    /// nothing built.
    /// </summary>
    public Action findAction(int actId)
    {
        if (m_actionDict.ContainsKey(actId)) { return m_actionDict[actId]; }
        return null;
    }
    /// <summary>
    /// Builds the group's actions on the manager from its own ids, then each member's ids. Ids
    /// missing from the action table are logged and skipped. Without rebuild, an already built
    /// dictionary is kept.
    /// </summary>
    public void buildActions(bool rebuild = false)
    {
        if (m_manager != null) { m_manager.buildActions(rebuild); return; }
        // --- avoid rebuild
        if (!rebuild && m_actionDict.Count > 0) { return; }
        Dictionary<int, TBL_Action> tableDict = TableDataManager<TBL_Action>.instance.getTbls();

        m_actionList.Clear();
        m_actionDict.Clear();
        m_actionClassIdList.Clear();

        foreach (int actId in actionIDList)
        {
            if (!tableDict.ContainsKey(actId))
            {
                Debug.LogWarning("Not found actId :" + actId + "/" + name);
                continue;
            }
            TBL_Action tbl = tableDict[actId];
            // Only action id 2 is renamed, and only by a non-empty name.
            if (actId == 2 && speciaActName != null && speciaActName != string.Empty)
            {
                tbl.Name = speciaActName;
            }
            Action newAct = new Action(tbl, this, this);
            // For the goods' own ids the first action per id wins, and only it is added to the
            // list.
            if (!m_actionDict.ContainsKey(actId)) { m_actionDict[actId] = newAct; m_actionList.Add(newAct); }

            int classId = tableDict[actId].ClassId;
            if (m_actionClassIdList.Contains(classId) == false) { m_actionClassIdList.Add(classId); }
        }

        // Each member's actions are built with that member as the second goods argument, so they
        // stay tied to the member.
        foreach (Goods member in m_memberList)
        {
            foreach (int actId in member.actionIDList)
            {
                if (!tableDict.ContainsKey(actId))
                {
                    Debug.LogWarning("Not found actId :" + actId + "/" + member.name);
                    continue;
                }
                TBL_Action tbl = tableDict[actId];
                if (actId == 2 && member.speciaActName != null && member.speciaActName != string.Empty)
                {
                    tbl.Name = member.speciaActName;
                }
                Action newAct = new Action(tbl, this, member);
                // Unlike the own ids, member actions are added to the list even when the id is
                // already in the dictionary. The list can then hold several actions for one id
                // while the dictionary keeps the first.
                if (!m_actionDict.ContainsKey(actId)) { m_actionDict[actId] = newAct; }
                m_actionList.Add(newAct);

                int classId = tableDict[actId].ClassId;
                if (m_actionClassIdList.Contains(classId) == false) { m_actionClassIdList.Add(classId); }
            }
        }
        // Users are told after every build, including one started by an item added or removed.
        notifyUserOnActUpdated();
    }

    /// <summary>
    /// The start sound plays on every start, since onUsed is true right after the count goes up.
    /// </summary>
    public override void onActionStart(Action act, Character user)
    {
        ++m_onUsedCount;
        if (onActStartEvent != null) { onActStartEvent(act, user); }
        if (m_audioPlayer != null && onUsed)
        {
            m_audioPlayer.playAudio(0);
        }
    }
    /// <summary>
    /// When the last action stops, end clip 1 plays if it can; otherwise the audio stops.
    /// </summary>
    public override void onActionStop(Action act, Character user, ActionController.InterruptType interruptType)
    {
        --m_onUsedCount;
        if (onActEndedEvent != null) { onActEndedEvent(act, user); }
        if (m_audioPlayer != null)
        {
            if (onUsed == false)
            {
                if (!m_audioPlayer.playAudio(1)) { m_audioPlayer.stopAudio(); }
            }
        }
    }

    /// <summary>
    /// Records in the user which dictionary actions it can do, then keeps, per action class, only
    /// the highest-level usable non-item action. Every usable item action is kept too. Class
    /// winners come first, then item actions.
    /// </summary>
    public List<Action> getEnabledActList(Character user)
    {
        user.actEnabledDict_Goods.Clear();
        foreach (int k in m_actionDict.Keys)
        {
            user.actEnabledDict_Goods[k] = user.canAct(m_actionDict[k]);
        }

        Dictionary<int, Action> tmpDict = new Dictionary<int, Action>();
        List<Action> tmpList = new List<Action>();
        foreach (Action act in m_actionList)
        {
            if (user.actEnabledDict_Goods[act.data.ActionId] == false) { continue; }
            // Actions owned by an item are never merged by class, so two items with the same
            // action both show.
            if (act.ownerPart is ItemGoods) { tmpList.Add(act); continue; }
            // Example: class 5 has levels 1 and 3, so level 3 is kept; on equal levels the first
            // in the list stays.
            if (tmpDict.ContainsKey(act.data.ClassId))
            {
                if (tmpDict[act.data.ClassId].data.Level >= act.data.Level) { continue; }
            }
            tmpDict[act.data.ClassId] = act;
        }
        List<Action> returnList = new List<Action>();
        returnList.AddRange(tmpDict.Values);
        returnList.AddRange(tmpList);
        return returnList;
    }

    /// <summary>
    /// Same selection as getEnabledActList, but over dictionary entries only, returned as class id
    /// to highest-level usable action.
    /// </summary>
    public Dictionary<int, Action> getEnabledActDictWithClass(Character user)
    {
        user.actEnabledDict_Goods.Clear();
        foreach (int k in m_actionDict.Keys)
        {
            user.actEnabledDict_Goods[k] = user.canAct(m_actionDict[k]);
        }

        Dictionary<int, Action> tmpDict = new Dictionary<int, Action>();
        foreach (int actID in user.actEnabledDict_Goods.Keys)
        {
            if (user.actEnabledDict_Goods[actID] == false) { continue; }
            Action act = actionDict[actID];
            if (tmpDict.ContainsKey(act.data.ClassId))
            {
                if (tmpDict[act.data.ClassId].data.Level >= act.data.Level) { continue; }
            }
            tmpDict[act.data.ClassId] = act;
        }
        return tmpDict;
    }

    /// <summary>
    /// Marks a press on this goods so that only a release following a press here acts.
    /// </summary>
    protected override void _onMouseDown(Vector3 pos)
    {
        m_onMouseDown = true;
    }

    /// <summary>
    /// On release in a game scene stage, a player who can act cancels everything and walks to the
    /// place bookPlace returns.
    /// </summary>
    protected override void _onMouseUp(Vector3 pos)
    {
        if (m_onMouseDown == true)
        {
            m_onMouseDown = false;
            MainGame game = MainGame.instance;
            if (game != null)
            {
                if (game.currentStage is GameSceneStage)
                {
                    Player player = GameWorld.Player;
                    if (player.canDoAct == false) { return; }
                    player.cancelAllAct();
                    player.moveTo(this.bookPlace(player), null);
                }
            }
        }
    }

    protected override void _onMouseDrag(Vector3 pos)
    {
    }

    /// <summary>
    /// Full volume nearer than the minimum range, silent at or past the maximum, linear in between.
    /// </summary>
    private void _audioDecay()
    {
        if (m_audioPlayer == null) { return; }
        GameWorldManager gwm = GameWorldManager.instance;
        float distance = getDistance(gwm.player);
        if (distance < gwm.system.audio_rangeMin) { m_audioPlayer.volumeRate = 1; return; }
        if (distance >= gwm.system.audio_rangeMax) { m_audioPlayer.volumeRate = 0; return; }

        // Example: min 2, max 10, distance 6 gives 1 - (6 - 2) / (10 - 2) = 0.5.
        m_audioPlayer.volumeRate = 1 - (distance - gwm.system.audio_rangeMin) / (gwm.system.audio_rangeMax - gwm.system.audio_rangeMin);
    }

    /// <summary>
    /// Loading is skipped in scene-maker mode. Otherwise the object is moved 0.1 along negative
    /// world z, then each field is read from the tag string. Each field sits between the first and
    /// last occurrence of its own delimiter.
    /// </summary>
    protected override void _onLoad(BaseData bd)
    {
        if (GameWorldManager.instance.SceneMakerMode) { return; }
        Vector3 pos = transform.position;
        pos.z -= 0.1f;
        transform.position = pos;
        string tmpStr = string.Empty;
        // load own id list
        int startIndex = bd.tag.IndexOf('{') + 1;
        // The value runs from just after the first delimiter up to the last one. A field whose
        // delimiters are missing or enclose nothing keeps its current value, e.g. "[[" leaves
        // speciaActName as it was.
        int endIndex = bd.tag.LastIndexOf('{');
        if (startIndex > -1 && endIndex > startIndex)
        {
            // Example: "{4,7,{" gives "4,7,", and splitting with empty entries dropped gives
            // owners 4 and 7.
            tmpStr = bd.tag.Substring(startIndex, endIndex - startIndex);
            ownerIdList.Clear();
            foreach (string s in tmpStr.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                ownerIdList.Add(Convert.ToInt32(s));
            }
        }
        // load isManager
        startIndex = bd.tag.IndexOf('}') + 1;
        endIndex = bd.tag.LastIndexOf('}');
        if (startIndex > -1 && endIndex > startIndex)
        {
            // Any value other than 1 reads as not a manager.
            int m = Convert.ToInt32(bd.tag.Substring(startIndex, endIndex - startIndex));
            isManager = m == 1 ? true : false;
        }
        // load groupId
        startIndex = bd.tag.IndexOf('<') + 1;
        endIndex = bd.tag.LastIndexOf('<');
        if (startIndex > -1 && endIndex > startIndex)
        {
            groupId = Convert.ToInt32(bd.tag.Substring(startIndex, endIndex - startIndex));
        }
        // load member index
        startIndex = bd.tag.IndexOf('>') + 1;
        endIndex = bd.tag.LastIndexOf('>');
        if (startIndex > -1 && endIndex > startIndex)
        {
            index = Convert.ToInt32(bd.tag.Substring(startIndex, endIndex - startIndex));
        }
        // load init id list
        startIndex = bd.tag.IndexOf('$') + 1;
        endIndex = bd.tag.LastIndexOf('$');
        if (startIndex > -1 && endIndex > startIndex)
        {
            tmpStr = bd.tag.Substring(startIndex, endIndex - startIndex);
            itemIdList.Clear();
            foreach (string s in tmpStr.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                itemIdList.Add(Convert.ToInt32(s));
            }
        }
        // load store class list
        startIndex = bd.tag.IndexOf('`') + 1;
        endIndex = bd.tag.LastIndexOf('`');
        if (startIndex > -1 && endIndex > startIndex)
        {
            tmpStr = bd.tag.Substring(startIndex, endIndex - startIndex);
            goodsPack.storeClassList.Clear();
            foreach (string s in tmpStr.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                goodsPack.storeClassList.Add(Convert.ToInt32(s));
            }
        }
        // load speciaPlace user
        startIndex = bd.tag.IndexOf('#') + 1;
        endIndex = bd.tag.LastIndexOf('#');
        if (startIndex > -1 && endIndex > startIndex)
        {
            speciaPlace.userId = Convert.ToInt32(bd.tag.Substring(startIndex, endIndex - startIndex));
        }
        // load storeType
        startIndex = bd.tag.IndexOf('=') + 1;
        endIndex = bd.tag.LastIndexOf('=');
        if (startIndex > -1 && endIndex > startIndex)
        {
            storeType = (StoreType)Convert.ToInt32(bd.tag.Substring(startIndex, endIndex - startIndex));
        }
        // load speciaBtnName
        startIndex = bd.tag.IndexOf('[') + 1;
        endIndex = bd.tag.LastIndexOf('[');
        if (startIndex > -1 && endIndex > startIndex)
        {
            speciaActName = bd.tag.Substring(startIndex, endIndex - startIndex);
        }        
        startIndex = bd.tag.IndexOf(']') + 1;
        endIndex = bd.tag.LastIndexOf(']');
        if (startIndex > -1 && endIndex > startIndex)
        {
            speciaBtnName = bd.tag.Substring(startIndex, endIndex - startIndex);
        }
        // load actions
        startIndex = bd.tag.IndexOf('&') + 1;
        endIndex = bd.tag.LastIndexOf('&');
        if (startIndex > -1 && endIndex > startIndex)
        {
            tmpStr = bd.tag.Substring(startIndex, endIndex - startIndex);
            actionIDList.Clear();
            foreach (string s in tmpStr.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                actionIDList.Add(Convert.ToInt32(s));
            }
        }

        //--- lightControllerGroupId（载入先于_onInit，按子物体上的灯光控制器判断）
        LightController lc = GetComponentInChildren<LightController>();
        // The group id is read only when a child LightController exists.
        if(lc != null)
        {
            startIndex = bd.tag.IndexOf('@') + 1;
            endIndex = bd.tag.LastIndexOf('@');
            if (startIndex > -1 && endIndex > startIndex)
            {
                lc.groupId = Convert.ToInt32(bd.tag.Substring(startIndex, endIndex - startIndex));
            }
        }
    }
    /// <summary>
    /// Writes the same delimiter pairs _onLoad reads, always in the same order. List fields write
    /// each id followed by a comma, and an empty list gives just the two delimiters, e.g. "{{".
    /// </summary>
    protected override void _onSave(ref BaseData bd)
    {
        // save ownerIdList
        bd.tag = "{";
        foreach (int id in ownerIdList) { bd.tag += id.ToString() + ","; }
        // save isManager
        bd.tag += "{";
        // A manager flag writes "}1}", which _onLoad reads back with the '}' pair.
        bd.tag += "}" + (isManager ? "1":"0") + "}";
        // save group
        bd.tag += "<" + groupId + "<";
        // save index
        bd.tag += ">" + index + ">";
        // save init id list
        bd.tag += "$";
        foreach (int id in itemIdList) { bd.tag += id.ToString() + ","; }
        bd.tag += "$";
        // save store class list
        bd.tag += "`";
        foreach (int id in goodsPack.storeClassList) { bd.tag += id.ToString() + ","; }
        bd.tag += "`";
        // save speciaPlace id
        bd.tag += "#" + speciaPlace.userId.ToString() + "#";
        // save storeType
        bd.tag += "=" + ((int)storeType).ToString() + "=";
        // save speciaBtnName
        bd.tag += "[" + speciaActName + "[";
        // speciaActName goes between '[' and speciaBtnName between ']'. Empty names write adjacent
        // delimiters, and _onLoad then leaves those fields unchanged.
        bd.tag += "]" + speciaBtnName + "]";
        // save action
        bd.tag += "&";
        foreach (int id in actionIDList) { bd.tag += id.ToString() + ","; }
        bd.tag += "&";

        //--- lightControllerGroupId
        if (m_haveLightController)
        {
            // Written only when _onInit found a light with its own controller, so _onLoad finds
            // '@' only on such goods.
            LightController lc = GetComponentInChildren<LightController>();
            bd.tag += "@" + lc.groupId + "@";
        }
    }

    /// <summary>
    /// Meets the pack owner interface by returning this component's own transform.
    /// </summary>
    Transform IGoodsPackOwner.transform
    {
        get { return transform; }
    }
}
