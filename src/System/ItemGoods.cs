/*
 * Represents an inventory item lying in the scene. It keeps its config row from TBL_Item and shows
 * its name, plus a stack count, on a UI text. When clicked, it walks the player over to it. On
 * arrival it moves itself from the scene's pack into the player's pack if there is room.
 */
using GameLogic;
/// <summary>
///  游戏物品类
/// </summary>
/// <remarks>
/// 不同于GoodsNormal作为通用的场景物体，例如用来散布的假树，或者作为方便配置的场景事件，都可以用这个类。
/// ItemGoods是专门针对于存在背包系统中的那些物品的逻辑模块，之所以不是应该继承自GoodsNormal。
/// 这也是为什么会有ObjctData和ItemGoods类在一种物品上分离的情况。这样做的好处是对于玩家背包内的物品。
/// 它将仅是一个数据对象。例如不会有OnTouch等需要和玩家交互的方法。如果不想要这样的效果，或者这个物品不能使
/// 用。那么可以不使用ItemGoods类。而只依赖ObjectData定义的属性。
/// </remarks>
public class ItemGoods : Goods {

    public int itemId;                                  // 物品ID
    public string itemName;                             // 物品名称
    public int itemCost;                                // 物品售价
    public bool itemUsed;                               // 物品是否已被消耗

    public UnityEngine.UI.Text uiName;

    private bool m_visible;                             // 这个控制是否可见
    private GoodsPack m_ownerPack;                      // 隶属的背包容器

    private TBL_Item m_itemData;                        // 物品配置数据
    public int count = 1;                               // 物品的数量 

    /// <summary>
    /// 物品配置数据
    /// </summary>
    public TBL_Item itemData {
        get {
            return m_itemData;
        }
        set {
            // Setting itemData also copies ItemId into itemId, so assigning through this property
            // keeps the two in step.
            itemId = value.ItemId;
            m_itemData = value;
        }
    }

    /// <summary>
    /// 隶属的背包
    /// </summary>
    public GoodsPack ownerPack {
        get {
            return m_ownerPack;
        }
        set {
            m_ownerPack = value;
        }
    }

    /// <summary>
    /// 是否可见
    /// </summary>
    public bool visible {
        get {
            return m_visible;
        }
        set {
            // The GameObject is activated or deactivated first. Reading visible only returns the
            // cached flag, so changing active state elsewhere isn't reflected here.
            gameObject.SetActive(value);
            m_visible = value;
        }
    }

    /// <summary>
    /// 当前物品是否是可以被使用的
    /// </summary>
    public bool canUseItem {
        get {
            // Usable only while not yet consumed and when the config's AttributeId is above zero;
            // an AttributeId of 0 or below makes the item unusable.
            return ((!itemUsed) && m_itemData.AttributeId > 0);
        }
    }

    /// <summary>
    /// 物品的当前耐久度（生命度）值
    /// </summary>
    public float durabilityRate {
        get {
            // A config Durability of zero or less reports a full rate of 1. Otherwise the rate is
            // current over max, e.g. 30 of 60 gives 0.5.
            if (itemData.Durability <= 0f)
                return 1f;

            return lifeData.durability/itemData.Durability;
        }
    }

    void OnGUI() {// draw the name of the item
        uiName.text = itemName;
        // The count suffix is added only when StackNum is above 0, e.g. name "Apple" with count 3
        // shows "Applex3".
        if (m_itemData.StackNum > 0) { // allow stacks
            uiName.text += "x" + count;
        }
    }

    public void onButtonClicked() {
        // 首先取消玩家当前的动作
        Player player = GameWorld.Player;
        player.cancelAllAct();

        // 然后让玩家移动到物品处，到达后拾取
        player.moveTo(transform.position, (ob) => {
            // Runs only once the player has arrived, so pack capacity is checked at arrival time,
            // not at click time.
            _pickUp();
        });
    }

    // 拾取物品
    private void _pickUp() {
        Player player = GameWorld.Player;
        // Capacity is checked for the whole count. If it doesn't fit, the player is notified and
        // the item stays in the scene.
        if (!player.goodsPack.canAddItem(itemData, count)) {
            player.onPackFull();
            return;
        }

        // 场景物体进包，这里的逻辑是简单的将物体从包裹中删除，然后添加到玩家的背包中
        locatedScene.goodsPack.swap(this, player.goodsPack);
    }
}
