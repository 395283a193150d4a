/*
 * Manages a pack of ItemGoods held by an IGoodsPackOwner. Items are created from TBL_Item table
 * rows, and new units are stacked into existing entries where StackNum allows. Items can be
 * destroyed, moved into another pack, used, aged by game time, and saved to or loaded from XML.
 * Every create, destroy, move and clear calls into m_owner, so bind must come before them, and
 * listeners added through registerEvent hear each add, remove and full pack. A static constructor
 * fills condition and function dictionaries keyed by display name, which let the logic system
 * query and change any pack.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GameLogic;
using UnityEngine;

/// <summary>
/// 物品群
/// </summary>
[Serializable]
public class GoodsPack : GameLogic.ILogicObject {
    /// <summary>
    /// A count of 0 marks a whole new entry, because a new ItemGoods raises the event with the
    /// default. A positive count is the number of units added to an existing stack, such as 1 when
    /// stacking in create or the merged count in swap.
    /// </summary>
    public delegate void onAddItem(ItemGoods ig, int count = 0);

    /// <summary>
    /// As with adding, a count of 0 means the entry left the pack, while a positive count is the
    /// number of units taken from a stack that stays.
    /// </summary>
    public delegate void onRemoveItem(ItemGoods ig, int count = 0);

    /// <summary>
    /// Raised only by create(TBL_Item) when no stack can take the unit and the pack has no free
    /// slot.
    /// </summary>
    public delegate void onPackFull(TBL_Item it);

    event onAddItem _onAddItemEvent;

    event onRemoveItem _onRemoveItemEvent;

    event onPackFull _onPackFullEvent;

    /// <summary>
    /// onFull may be null; adding a null delegate to an event leaves it unchanged. Pass the same
    /// delegates to releaseEvent to detach them.
    /// </summary>
    public void registerEvent(onAddItem onAdd, onRemoveItem onRemove, onPackFull onFull = null) {
        _onAddItemEvent += onAdd;
        _onRemoveItemEvent += onRemove;
        _onPackFullEvent += onFull;
    }

    public void releaseEvent(onAddItem onAdd, onRemoveItem onRemove, onPackFull onFull = null) {
        _onAddItemEvent -= onAdd;
        _onRemoveItemEvent -= onRemove;
        _onPackFullEvent -= onFull;
    }

    public bool enabled;
    /// <summary>
    /// 0 means unlimited, as read by haveEmptySpace and emptySpace. The limit counts entries
    /// (stacks), not units.
    /// </summary>
    public int maxStoreCount;
    public string packName;
    /// <summary>
    /// An empty list accepts every class in checkGoodsClass.
    /// </summary>
    public List<int> storeClassList = new List<int>();
    [HideInInspector]
    public List<ItemGoods> itemList = new List<ItemGoods>();

    /// <summary>
    /// Set only through bind. create, destroy, swap, discard and clear dereference it.
    /// </summary>
    IGoodsPackOwner m_owner;
    public IGoodsPackOwner owner {
        get { return m_owner; }
    }

    public void bind(IGoodsPackOwner owner) {
        m_owner = owner;
    }

    public bool checkGoodsClass(int goodsClassId) {
        if (storeClassList.Count == 0) 
            return true;
        return storeClassList.Contains(goodsClassId);
    }

    public bool haveEmptySpace {
        get { return maxStoreCount == 0 ? true : maxStoreCount > itemList.Count; }
    }

    /// <summary>
    /// Unlimited packs report 9999999. Otherwise the result is slots left; for example,
    /// maxStoreCount 10 with 7 entries gives 3.
    /// </summary>
    public int emptySpace {
        get { return maxStoreCount == 0 ? 9999999 : maxStoreCount - itemList.Count; }
    }

    /// <summary>
    /// Returns every stack with the id, so the list length counts stacks, not units. It is empty
    /// when there is no match.
    /// </summary>
    public List<ItemGoods> findItems(int itemId) {
        List<ItemGoods> items = new List<ItemGoods>();
        foreach (ItemGoods ig in itemList)
            if (ig.itemId == itemId)
                items.Add(ig);
        return items;
    }

    public List<ItemGoods> findItemsByClass(int classId) {
        List<ItemGoods> items = new List<ItemGoods>();
        foreach (ItemGoods ig in itemList)
            if (ig.classID == classId)
                items.Add(ig);
        return items;
    }

    /// <summary>
    /// Returns the first match in list order, or null.
    /// </summary>
    public ItemGoods findItemGoods(int itemId) {
        foreach (ItemGoods ig in itemList)
            if (ig.itemId == itemId)
                return ig;
        return null;
    }

    /// <summary>
    /// Reads ClassId from the table row instead of the classID field. create sets both from the
    /// same value.
    /// </summary>
    public ItemGoods findItemGoodsByClass(int classId) {
        foreach (ItemGoods ig in itemList) {
            TBL_Item tbl =  ig.itemData;
            if (tbl.ClassId == classId)
                return ig;
        }
        return null;
    }

    /// <summary>
    /// The &lt;= comparison makes ties go to the last such stack; with counts 3, 1, 1 the third
    /// entry is returned. Returns null when the id is absent.
    /// </summary>
    public ItemGoods findMinNumStackItemGoods(int itemId) {
        ItemGoods goods = null;
        int minCount = 99999999;
        foreach (ItemGoods ig in itemList) {
            if (ig.itemId == itemId) {
                if (ig.count <= minCount) {
                    minCount = ig.count;
                    goods = ig;
                }
            }
        }
        return goods;
    }

    void _onAddItem(ItemGoods ig, int count = 0) {
        if (_onAddItemEvent != null)
            _onAddItemEvent(ig, count);
    }

    void _onRemoveItem(ItemGoods ig, int count = 0) {
        if (_onRemoveItemEvent != null)
            _onRemoveItemEvent(ig, count);
    }

    /// <summary>
    /// 指定道具id创建的对象
    /// </summary>
    /// <param name="itemId"></param>
    /// <param name="durableRatio"></param>
    /// <param name="chance"></param>
    /// <returns></returns>
    public ItemGoods create(int itemId, float durableRatio = 1.0f, int chance = 100) {
        TBL_Item tbl_item;
        if (!TableDataManager<TBL_Item>.instance.getTbls(0).TryGetValue(itemId, out tbl_item))
            return null;
        if (Func.RandomNumberRange(1, 100) <= chance) {
            ItemGoods igNew = create(tbl_item); //道具
            if (igNew != null) {
                igNew.durability = tbl_item.Durability * durableRatio;
            }
            return igNew;
        }
        return null;
    }

    /// <summary>
    /// True if any stack of this id has room for count more units. With StackNum 5 and a stack of
    /// 4, count 1 passes but count 2 needs a free slot. StackNum 0 means not stackable, so only a
    /// free slot helps.
    /// </summary>
    public bool canAddItem(TBL_Item item, int count = 1) {
        foreach (ItemGoods ig in itemList)
        {
            if (ig.itemId == item.ItemId && item.StackNum > 0 && ig.count + count <= item.StackNum)
                return true;
        }
        return haveEmptySpace;
    }

    /// <summary>
    /// 指定数据创建的对象
    /// </summary>
    /// <param name="item"></param>
    /// <param name="isLoadData">是否为载入数据过程</param>
    /// <returns></returns>
    public ItemGoods create(TBL_Item item, bool isLoadData = false) {
        // 查找背包中是否有已存在的项，有则进行累积个数（载入存档时各堆照存档分开）
        foreach (ItemGoods ig in itemList) {
            // During loading every saved entry becomes its own ItemGoods. Otherwise the first
            // stack of the same id below StackNum takes one unit and is returned, with the event
            // count 1.
            if (!isLoadData && ig.itemId == item.ItemId && item.StackNum > 0) {
                if (ig.count < item.StackNum) {
                    ++ig.count;
                    _onAddItem(ig, 1);
                    return ig;
                }
            }
        }

        // 是否有足够的背包空间
        if (!haveEmptySpace) {
            // No new entry is made when every slot is taken; listeners learn which table row was
            // refused.
            if (_onPackFullEvent != null)
                _onPackFullEvent(item);
            return null;
        }

        // Part 50000 from PrefabFactory is cast to ItemGoods. Parenting with false keeps its local
        // transform under the owner.
        ItemGoods goods = PrefabFactory.instance.createPart(50000) as ItemGoods;
        goods.transform.SetParent(m_owner.transform, false);
        goods.ownerPack = this;
        goods.transform.localScale = Vector3.one;
        goods.partName = item.Name;
        // nameList[0] is assigned below, so an empty list first gets one slot.
        if (goods.nameList.Count == 0) 
            goods.nameList.Add("");
        goods.itemName = item.Name;
        goods.itemData = item;
        goods.nameList[0] = item.Name;
        // Only positive action ids are added.
        if (item.ActionId > 0) 
            goods.actionIDList.Add(item.ActionId);
        goods.cost = item.Cost;
        goods.classID = item.ClassId;
        // Perpetual unless the row has positive Durability or Time. Then flag mask 2 selects
        // Durables, and anything else Consumables.
        LifeData.LifeType lt = LifeData.LifeType.Perpetual;
        if (item.Durability > 0 || item.Time > 0) {
            if (Func.IsSomeValueInMask(item.Flag, 2))
                lt = LifeData.LifeType.Durables;
            else
                lt = LifeData.LifeType.Consumables;
        }
        goods.lifeData.init(goods.uId, item.ActionId, lt, item.Durability, item.Time);

        // The entry is stored and deactivated. The owner is told in every case, but pack listeners
        // are not told while loading.
        itemList.Add(goods);
        goods.gameObject.SetActive(false);
        m_owner.onAddItem(goods, isLoadData);

        if (!isLoadData)
            _onAddItem(goods);

        return goods;
    }

    /// <summary>
    /// For stackable ids the smallest stack is chosen. If it holds more than count it shrinks by
    /// count; otherwise the whole stack goes, whatever count was. For example, a smallest stack of
    /// 2 with count 5 removes those 2 and returns true. For non-stackable ids the first entry is
    /// removed. Removal updates the list, owner and listeners before the GameObject is destroyed.
    /// </summary>
    public bool destroyItem(int itemId, int count = 1) {
        ItemGoods goods = findItemGoods(itemId);
        if (goods == null) 
            return false;
        if (goods.itemData.StackNum > 0) {
            goods = findMinNumStackItemGoods(itemId);
            if (goods.count > count) {
                goods.count -= count;
                _onRemoveItem(goods, count);
                return true;
            }
        }
        itemList.Remove(goods);
        m_owner.onRemoveItem(goods);
        _onRemoveItem(goods);
        GameObject.Destroy(goods.gameObject);       
        return true;
    }

    /// <summary>
    /// Stacks with more units than count shrink by count; anything else is removed whole. An ig not
    /// in this pack is ignored.
    /// </summary>
    public void destroy(ItemGoods ig, int count = 1) {
        if (!itemList.Contains(ig))
            return;
        if (ig.itemData.StackNum > 0 && ig.count > count) {
            ig.count -= count;
            _onRemoveItem(ig, count);
            return;
        }
        itemList.Remove(ig);
        m_owner.onRemoveItem(ig);
        _onRemoveItem(ig);
        GameObject.Destroy(ig.gameObject);
    }

    /// <summary>
    /// Removes the first entry with the id entirely, whatever its count. Nothing happens if none
    /// matches.
    /// </summary>
    public void destroy(int itemId) {
        ItemGoods ig = null;
        for (int i = 0; i < itemList.Count; ++i) {
            if (itemList[i].itemId == itemId) {
                ig = itemList[i];
                itemList.RemoveAt(i);
                break;
            }
        }
        if (ig != null) {
            m_owner.onRemoveItem(ig);
            _onRemoveItem(ig);
            GameObject.Destroy(ig.gameObject);
        }
    }

    /// <summary>
    /// 交换
    /// </summary>
    /// <param name="ig">需要交换的对象</param>
    /// <param name="target">交换到</param>
    /// <returns></returns>
    public bool swap(ItemGoods ig, GoodsPack target) {
        foreach (ItemGoods goods in target.itemList) {
            if (goods.itemId == ig.itemData.ItemId && ig.itemData.StackNum > 0 && goods.count + ig.count <= ig.itemData.StackNum) {
                itemList.Remove(ig);
                m_owner.onRemoveItem(ig);
                _onRemoveItem(ig);
                goods.count += ig.count;
                target._onAddItem(goods, ig.count);
                GameObject.Destroy(ig.gameObject);
                return true;
            }
        }
        if (!target.haveEmptySpace)
            return false;
        itemList.Remove(ig);
        m_owner.onRemoveItem(ig);
        _onRemoveItem(ig);
        // SetParent without a second argument keeps the world position. Scale is reset on the next
        // line.
        ig.transform.SetParent(target.m_owner.transform);
        ig.transform.localScale = Vector3.one;
        ig.ownerPack = target;
        target.itemList.Add(ig);
        target.m_owner.onAddItem(ig, false);
        target._onAddItem(ig);
        return true;
    }

    //丢弃
    public bool discard(ItemGoods ig, IGoodsPackOwner target = null) {   //target 丢弃的目标(默认所在场景的列表)
        if (target == null) {
            target = m_owner;
        }
        GameScene gs = target.locatedScene;
        // Refuses whenever the scene pack has no free slot, even if swap could have merged into a
        // stack there.
        if (!gs.goodsPack.haveEmptySpace) {
            return false;   //目标的GoodsPack没空格
        }
        Vector3 v = Vector3.zero;
        v.z = -5;
        ig.transform.localPosition = v;
        return swap(ig, gs.goodsPack);
    }

    /// <summary>
    /// 使用道具
    /// </summary>
    /// <param name="ig">直接使用的物品</param>
    /// <returns>是否需要保持操作，-1：没有任何操作；0：正常使用；1：保持状态</returns>
    public int use(ItemGoods ig) {
        if (ig.itemUsed || ig.itemData.AttributeId <= 0) //没有被使用过并且有属性
            return -1;

        if (m_owner is Player) 
            ((Player)m_owner).AttributeRevise(ig.itemData.AttributeId, 1);

        if (Func.IsSomeValueInMask(ig.itemData.Flag, 4)) { //道具有“使用时保持状态”属性的情况
            ig.itemUsed = true;
            return 1;
        }

        destroy(ig, 1);
        return 0;
    }

    /// <summary>
    /// The owner, if a Character or Goods, is told first. Items with flag mask 2 stay in the pack.
    /// Others leave the list, with owner and listeners notified; this method does not destroy the
    /// GameObject.
    /// </summary>
    public void onItemUseUp(ItemGoods ig) {
        if (m_owner is Character) {
            ((Character)m_owner).onPackItemGoodsUseUp(ig);
        } else if (m_owner is Goods) {
            ((Goods)m_owner).onPackItemGoodsUseUp(ig);
        }

        if (Func.IsSomeValueInMask(ig.itemData.Flag, 2)) {            //可重复道具
            return;
        }

        itemList.Remove(ig);
        m_owner.onRemoveItem(ig);
        _onRemoveItem(ig);
    }

    public void onItemDamaged(ItemGoods ig) {
        if (m_owner is Character) {
            ((Character)m_owner).onPackItemGoodsDamaged(ig);
        } else if (m_owner is Goods) {
            ((Goods)m_owner).onPackItemGoodsDamaged(ig);
        }
    }

    //保鲜设施增益
    public float freshKeepingRate = 1;

    /// <summary>
    /// Items receive gameDeltaTime / freshKeepingRate. Rate 2 halves time and rate 0.5 doubles it.
    /// Rate 0 passes 0, and rates just above 0 but below 0.0001 use ratio 0.0001. Iterating from
    /// the end means an entry removed during its own update does not shift entries still to be
    /// visited.
    /// </summary>
    public void onGameTimeUpdate(float gameDeltaTime) {
        for (int i = itemList.Count - 1; i >= 0; --i)
        {
            float ratio = freshKeepingRate < 0.0001f ? 0.0001f : 1 / freshKeepingRate;
            itemList[i].onGameTimeUpdate(freshKeepingRate == 0 ? 0 : gameDeltaTime * ratio);
        }
    }

    /// <summary>
    /// The owner is told before the list empties. No remove events fire and no GameObjects are
    /// destroyed here.
    /// </summary>
    public void clear() {
        m_owner.onClearPack();
        itemList.Clear();
    }

    /// <summary>
    /// Checks only the first stack of the id. Type 0 tests durabilityRate &gt;= rate, type 1 tests
    /// &lt;= rate, and any other type is false.
    /// </summary>
    public bool itemDurableCheck(int itemId, int type, float rate) {
        ItemGoods ig = findItemGoods(itemId);
        if (ig == null) {
            return false;
        }

        switch (type) {
            case 0: return ig.durabilityRate >= rate;
            case 1: return ig.durabilityRate <= rate;
            default: return false;
        }
    }

    /// <summary>
    /// An inclusive range on the first stack of the id. from and to are on the same scale as
    /// durabilityRate; the conditions pass percentages divided by 100.
    /// </summary>
    public bool itemDurableRateInRange(int itemId, double from, double to) {
        ItemGoods ig = findItemGoods(itemId);
        if (ig == null) {
            return false;
        }
        return ig.durabilityRate >= from && ig.durabilityRate <= to;
    }

    public bool itemDurableRateInRangeByClass(int classId, double from, double to) {
        ItemGoods ig = findItemGoodsByClass(classId);
        if (ig == null) {
            return false;
        }
        return ig.durabilityRate >= from && ig.durabilityRate <= to;
    }

    public bool classItemDurableCheck(int classId, int type, float rate) {
        ItemGoods ig = findItemGoodsByClass(classId);
        if (ig == null) {
            return false;
        }

        switch (type) {
            case 0: return ig.durabilityRate >= rate;
            case 1: return ig.durabilityRate <= rate;
            default: return false;
        }
    }

    #region --存取--

    /// <summary>
    /// One saved stack. Its fields match the attributes that xml_save writes.
    /// </summary>
    public class ItemLifeSaveData
    {
        public int itemId;
        public string itemName;
        public int count;
        public float durability;
        public float lifeTime;
    }

    /// <summary>
    /// An unknown id logs a warning and returns null. create runs in load mode, so nothing stacks
    /// and listeners are not told. Name, count and life data then replace the defaults.
    /// </summary>
    public ItemGoods load(ItemLifeSaveData sd) {
        Dictionary<int, TBL_Item> tblList = TableDataManager<TBL_Item>.instance.getTbls(0);
        TBL_Item item;
        if (!tblList.TryGetValue(sd.itemId, out item)) {
            Debug.LogWarning("Not found TBL_Item data. ID:" + sd.itemId);
            return null;
        }
        ItemGoods ig = create(item, true);
        if (ig == null)
            return null;
        ig.itemName = sd.itemName;
        ig.count = sd.count;
        ig.lifeData.set(sd.durability, sd.lifeTime);
        return ig;
    }

    /// <summary>
    /// XML 保存
    /// </summary>
    /// <param name="xWriter"></param>
    public void xml_save(XmlTextWriter xWriter) {
        xWriter.WriteStartElement("goodsPack");
        xWriter.WriteAttributeString("num", itemList.Count.ToString());
        for (int i = 0; i < itemList.Count; i++) {
            ItemGoods ig = itemList[i];
            xWriter.WriteStartElement("item");
            xWriter.WriteAttributeString("id", itemList[i].itemId.ToString());
            xWriter.WriteAttributeString("name", itemList[i].itemName);
            xWriter.WriteAttributeString("count", ig.count.ToString());
            xWriter.WriteAttributeString("durability", ig.durability.ToString());
            xWriter.WriteAttributeString("lifeTime", ig.lifeTime.ToString());
            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();
    }

    /// <summary>
    /// XML 载入
    /// </summary>
    /// <param name="xReader"></param>
    public void xml_load(XmlReader xReader) {
        do {
            xReader.Read();
        } while (xReader.NodeType != XmlNodeType.Element);

        int nodeNum = Convert.ToInt32(xReader.GetAttribute("num"));
        Dictionary<int, TBL_Item> tblList = TableDataManager<TBL_Item>.instance.getTbls(0);
        for (int i = 0; i < nodeNum; ++i)   //子节点
        {
            do {
                xReader.Read();
            } while (xReader.NodeType != XmlNodeType.Element);

            int itemId = Convert.ToInt32(xReader.GetAttribute("id"));
            TBL_Item item;
            if (!tblList.TryGetValue(itemId, out item)) {
                Debug.LogWarning("Not found TBL_Item data. ID:" + itemId);
                continue;
            }
            ItemGoods ig = create(item, true);
            if (ig == null)
                continue;
            ig.itemName = xReader.GetAttribute("name");
            ig.count = Convert.ToInt32(xReader.GetAttribute("count"));
            ig.lifeData.set(Convert.ToSingle(xReader.GetAttribute("durability")),
                            Convert.ToSingle(xReader.GetAttribute("lifeTime")), item.Durability > 0, item.Time > 0);
        }
    }
    #endregion

    #region --逻辑对象--
    public string titleName { get { return "物品"; } }
    /// <summary>
    /// These constants are both the dictionary keys and the names shown to the logic system.
    /// </summary>
    public const string NAME_COND_SpaceNumGreaterEqual = "剩余空间大于等于";
    public const string NAME_COND_SpaceNumLessEqual = "剩余空间小于等于";
    public const string NAME_COND_ItemNumRange = "道具数量区间";
    public const string NAME_COND_ItemDurableRange = "道具耐久区间";
    public const string NAME_COND_ItemClassNumRange = "某类道具数量区间";
    public const string NAME_COND_ItemClassDurableRange = "某类道具耐久区间";
    public const string NAME_COND_ItemHave = "拥有道具";
    public const string NAME_COND_ItemClassHave = "拥有某类道具";

    public const string NAME_FUNC_AddSpace = "增加道具空间";
    public const string NAME_FUNC_AddItem = "添加道具";
    public const string NAME_FUNC_AddItemDur = "添加道具及耐久";
    public const string NAME_FUNC_RemoveItem = "移除道具";
    public const string NAME_FUNC_AddItemDurableRatio = "按比增加道具耐久";
    public const string NAME_FUNC_AddItemRandom = "概率添加道具";

    /// <summary>
    /// Registers the pack under titleName.
    /// </summary>
    public IndexNode<ILogicObject> createIndexNode() {
        return new IndexNode<ILogicObject>(titleName, this);
    }

    /// <summary>
    /// Shared by every pack and filled once by the static constructor; conditionDict returns this
    /// instance.
    /// </summary>
    public static Dictionary<string, ConditionData> _condDict;
    public Dictionary<string, ConditionData> conditionDict { get { return _condDict; } }

    public static Dictionary<string, FunctionData> _funcDict;
    public Dictionary<string, FunctionData> functionDict { get { return _funcDict; } }

    /// <summary>
    /// Each entry pairs a name with argument types and a delegate that casts the target to
    /// GoodsPack. Some also carry a display template with numbered placeholders.
    /// </summary>
    static GoodsPack() {
        _condDict = new Dictionary<string, ConditionData>() {
            {
                NAME_COND_SpaceNumGreaterEqual, new ConditionData(NAME_COND_SpaceNumGreaterEqual, ValueArgs.Type.Value,
                    new List<ArgsInputType>() { ArgsInputType.Int },
                    (ILogicObject target, ValueArgs args) => {
                        // Unlimited packs report 9999999, so ordinary thresholds pass.
                        return ((GoodsPack) target).emptySpace >= args.value;
                    })
            },
            {
                NAME_COND_SpaceNumLessEqual, new ConditionData(NAME_COND_SpaceNumLessEqual, ValueArgs.Type.Value,
                    new List<ArgsInputType>() { ArgsInputType.Int },
                    (ILogicObject target, ValueArgs args) => {
                        return ((GoodsPack) target).emptySpace <= args.value;
                    })
            },
            {
                NAME_COND_ItemNumRange, new ConditionData(NAME_COND_ItemNumRange, ValueArgs.Type.IndexValueArray,
                    new List<ArgsInputType>() { ArgsInputType.Item, ArgsInputType.UIntRange },
                    (ILogicObject target, ValueArgs args) => {
                        // Counts stacks of the item, not units, within an inclusive range.
                        int num = ((GoodsPack)target).findItems(args.index).Count;
                        return num >= args.valueList[0] && num <= args.valueList[1];
                    }, "道具[0]数量[1]~[2]个")
            },
            {
                NAME_COND_ItemDurableRange, new ConditionData(NAME_COND_ItemDurableRange, ValueArgs.Type.IndexValueArray,
                    new List<ArgsInputType>() { ArgsInputType.Item, ArgsInputType.RatioRange },
                    (ILogicObject target, ValueArgs args) => {
                        // Percent arguments become fractions; for example, 20 and 80 test 0.2 to
                        // 0.8.
                        return ((GoodsPack)target).itemDurableRateInRange(args.index, args.valueList[0] / 100d, args.valueList[1] / 100d);
                    }, "道具[0]耐久[1]%~[2]%")
            },

            {
                NAME_COND_ItemClassNumRange, new ConditionData(NAME_COND_ItemClassNumRange, ValueArgs.Type.IndexValueArray,
                    new List<ArgsInputType>() { ArgsInputType.ItemClass, ArgsInputType.UIntRange },
                    (ILogicObject target, ValueArgs args) => {
                        // Counts stacks whose classID matches, within an inclusive range.
                        int num = ((GoodsPack)target).findItemsByClass(args.index).Count;
                        return num >= args.valueList[0] && num <= args.valueList[1];
                    }, "[0]类道具数量[1]~[2]个")
            },
            {
                NAME_COND_ItemClassDurableRange, new ConditionData(NAME_COND_ItemClassDurableRange, ValueArgs.Type.IndexValueArray,
                    new List<ArgsInputType>() { ArgsInputType.ItemClass, ArgsInputType.RatioRange },
                    (ILogicObject target, ValueArgs args) => {
                        // Tests only the first stack found for the class.
                        return ((GoodsPack)target).itemDurableRateInRangeByClass(args.index, args.valueList[0] / 100d, args.valueList[1] / 100d);
                    }, "[0]类道具耐久[1]%~[2]%")
            },

            {
                NAME_COND_ItemHave, new ConditionData(NAME_COND_ItemHave, ValueArgs.Type.Index,
                    new List<ArgsInputType>() { ArgsInputType.Item },
                    (ILogicObject target, ValueArgs args) => {
                        // True when at least one stack of the item exists.
                        return ((GoodsPack) target).findItemGoods(args.index) != null;
                    }, "拥有道具[0]")
            },
            {
                NAME_COND_ItemClassHave, new ConditionData(NAME_COND_ItemClassHave, ValueArgs.Type.Index,
                    new List<ArgsInputType>() { ArgsInputType.ItemClass },
                    (ILogicObject target, ValueArgs args) => {
                        // True when any stack's table ClassId matches.
                        return ((GoodsPack) target).findItemGoodsByClass(args.index) != null;
                    }, "拥有[0]类道具")
            },
        };

        // Each delegate returns whether the action took effect.
        _funcDict = new Dictionary<string, FunctionData>() {
            {
                NAME_FUNC_AddSpace, new FunctionData(NAME_FUNC_AddSpace, ValueArgs.Type.Value,
                    new List<ArgsInputType>() { ArgsInputType.Int },
                    (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => {
                        ((GoodsPack) target).maxStoreCount += (int)args.value;
                        // The value was just added to maxStoreCount. A pack that was unlimited at
                        // 0 becomes limited; for example, 0 + 5 gives five slots.
                        return true;
                    })
            },
            {
                NAME_FUNC_AddItem, new FunctionData(NAME_FUNC_AddItem, ValueArgs.Type.Index,
                    new List<ArgsInputType>(){ ArgsInputType.Item }, 
                    (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => {
                        // Full durability and chance 100. Stacking into an existing entry also
                        // counts as success.
                        return ((GoodsPack)target).create(args.index) != null;
                    })
            },
            {
                NAME_FUNC_AddItemDur, new FunctionData(NAME_FUNC_AddItemDur, ValueArgs.Type.IndexValue,
                    new List<ArgsInputType>(){ ArgsInputType.Item, ArgsInputType.Ratio }, 
                    (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => {
                        // The ratio is a percentage; 50 gives half the table durability.
                        return ((GoodsPack)target).create(args.index, (float)args.value / 100f) != null;
                    }, "添加道具[0]([1]%)")
            },
            {
                NAME_FUNC_RemoveItem, new FunctionData(NAME_FUNC_RemoveItem, ValueArgs.Type.Index,
                    new List<ArgsInputType>(){ ArgsInputType.Item }, 
                    (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => {
                        // Removes one unit, or the whole smallest stack if it holds only one.
                        return ((GoodsPack)target).destroyItem(args.index, 1);
                    })
            },
            {
                NAME_FUNC_AddItemDurableRatio, new FunctionData(NAME_FUNC_AddItemDurableRatio, ValueArgs.Type.IndexValue,
                    new List<ArgsInputType>(){ ArgsInputType.Item, ArgsInputType.Ratio }, 
                    (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => {
                        // Only the first stack of the item is changed.
                        ItemGoods ig = ((GoodsPack)target).findItemGoods(args.index);
                        if (ig == null) {
                            return false;
                        }

                        // Adds a percentage of table durability and caps at the table value. For
                        // example, with table 200, current 150 and value 50, the sum is 250, so
                        // the result is 200.
                        ig.durability += (float)args.value / 100f * ig.itemData.Durability;
                        if (ig.durability > ig.itemData.Durability) {
                            ig.durability = ig.itemData.Durability;
                        }
                        return true;
                    }, "增加[0]道具[1]%耐久")
            },
            {
                NAME_FUNC_AddItemRandom, new FunctionData(NAME_FUNC_AddItemRandom, ValueArgs.Type.IndexValue,
                    new List<ArgsInputType>(){ ArgsInputType.Item, ArgsInputType.Ratio }, 
                    (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) => {
                        // The value is the percent chance passed to create.
                        return ((GoodsPack)target).create(args.index, 1.0f, (int)args.value) != null;
                    }, "[1]%概率添加道具[0]")
            },
        };
    }
    #endregion
}
