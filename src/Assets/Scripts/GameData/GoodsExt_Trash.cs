/*
 * A trash can that characters can put items into and seek items from. Its contents are cleared
 * every five game hours, starting at the next 05:00, and a roll can add one worn item back.
 * Seekers are tracked per character in m_seekTimers and get a find attempt every 360 game seconds
 * until their act ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoodsExt_Trash : GoodsExt_Base
{
    /// <summary>
    /// Game seconds between find attempts; the first attempt also waits this long.
    /// </summary>
    const float seekTime = 360f;

    private Dictionary<Character, float> m_seekTimers = new Dictionary<Character, float>();     // 各翻找者的计时
    private float m_updateTimer;
    
    protected override void _onInit()
    {
        _addAction(SpecialActId.Trash);
        _addAction(SpecialActId.SeekTrash);

        GameWorldManager.GameTime time = GameWorldManager.instance.gameTime;
        //5点开始后每5小时更新一次
        m_updateTimer = 18000 - time.hour * 3600 - time.minute * 60;
        if(m_updateTimer < 0)
            m_updateTimer += 86400f;

        if (!MainGame.instance.isLoadSaveData)
            _updateItemList();
    }
    protected override void _onGameTimeUpdate(float gameDeltaTime)
    {
        if (m_updateTimer <= 0)
        {
            if (m_goods.userList.Contains(GameWorld.Player) == false)
            {
                _updateItemList();
                // Adding rather than resetting keeps refreshes on a five-hour grid. An overdue
                // refresh waits while the player is in userList.
                m_updateTimer += 18000f;
            }
        }
        else
            m_updateTimer -= gameDeltaTime;

        // Iterating a snapshot of the keys lets entries change during the loop, for example when a
        // cancelled act reaches _onActEnded. The ContainsKey check skips seekers removed that way.
        foreach (Character user in new List<Character>(m_seekTimers.Keys))
        {
            if (!m_seekTimers.ContainsKey(user))
                continue;
            m_seekTimers[user] -= gameDeltaTime;
            if (m_seekTimers[user] <= 0)
            {
                // The timer restarts before the attempt, so an NPC keeps trying every 360 seconds.
                // A player attempt always cancels the player's acts, so the player gets one
                // attempt per SeekTrash act.
                m_seekTimers[user] = seekTime;

                if (user is Player)
                    _onPlayerSeekTrash(user as Player);
                else
                    _onNpcSeekTrash(user);
            }
        }
    }
    protected override void _onMinuteChanged(float addMinute)
    {
    }
    protected override void _onActStart(Action act, Character user)
    {
        GameWorldManager.instance.system.speedUpLock = false;

        if (act.data.ActionId == GoodsExt_Base.SpecialActId.Trash)
        {
            if (user is Player)
                _onPlayerTrash(user as Player);
            else
                _onNpcTrash(user);
        }
        else if (act.data.ActionId == GoodsExt_Base.SpecialActId.SeekTrash)
        {
            if (user is Player && user.goodsPack.haveEmptySpace == false)
            {
                user.say("东西都拿不下了,还翻什么垃圾....", 0);
                (user as Player).cancelAllAct();
                return;
            }
            m_seekTimers[user] = seekTime;
        }
    }
    protected override void _onActEnded(Action act, Character user)
    {
        // Any ended act stops this user's seeking, whatever its id.
        m_seekTimers.Remove(user);
    }

    #region 自定义

    private void _updateItemList()
    {
        m_goods.goodsPack.clear();
        // Each refresh empties the trash; only a roll of 0 puts one random item back.
        if (Func.RandomNumberRange(0, 9) == 0)
            _randomAddItem();
    }
    private void _randomAddItem()
    {
        List<TBL_Item> tblItems = m_goods.itemIdList.Count > 0 ? getTblItemsWithId(m_goods.itemIdList) : getTblItemsWithClass(m_goods.goodsPack.storeClassList);
        // The item starts with 10–60% of its table durability and life time.
        ItemGoods itemGoods = m_goods.goodsPack.create(tblItems[Func.RandomNumberRange(0, tblItems.Count - 1)], false);
        //耐久值
        if (itemGoods.itemData.Durability > 0)
            itemGoods.durability = Func.RandomNumberRange(0.1f, 0.6f) * itemGoods.itemData.Durability;
        if (itemGoods.itemData.Time > 0)
            itemGoods.lifeTime = Func.RandomNumberRange(0.1f, 0.6f) * itemGoods.itemData.Time;
    }
    private void _onPlayerTrash(Player user)
    {
        //弹出菜单
        GameStoreUI_Trash trash = PrefabFactory.instance.create<GameStoreUI_Trash>(DataPathManager.resPrefabLoadPath + "Modules/GameStoreTrashFrame");
        trash.init(m_goods.goodsPack, user.goodsPack);
    }
    private void _onNpcTrash(Character user)
    {
        // An NPC trashing into a full can is force-stopped. Otherwise it moves one random item of
        // its own into the trash. With an empty pack, a roll of 1 adds a random item to the trash,
        // and any other roll stops the action.
        if (m_goods.goodsPack.haveEmptySpace == false)
        {
            user.actController.stopAction(ActionController.InterruptType.Compel, true);
            return;
        }

        int count = user.goodsPack.itemList.Count;
        if (count > 0)
            //强制交换物品到自己的仓储之中
            user.goodsPack.swap(user.goodsPack.itemList[Func.RandomNumberRange(0, count - 1)], m_goods.goodsPack);
        else
        {
            if (Func.RandomNumberRange(0, 4) == 1)
                //随机添加商品到自己的仓储
                _randomAddItem();
            else
                user.actController.stopAction(ActionController.InterruptType.Compel, true);

        }
    }
    private void _onPlayerSeekTrash(Player user)
    {
        if (m_goods.goodsPack.itemList.Count == 0)
        {
            user.say("翻遍了,应该没什么能用的东西了", 0);
            user.cancelAllAct();
            return;
        }

        if (user.goodsPack.haveEmptySpace == false)
        {
            user.say("东西都拿不下了,还翻什么垃圾....", 0);
            user.cancelAllAct();
            return;
        }

        ItemGoods itemGoods = _tryGetItemFromTrash();
        if (itemGoods != null)
        {
            user.say("嘿嘿~找到了" + itemGoods.itemName, 0);
            m_goods.goodsPack.swap(itemGoods, user.goodsPack);
            user.cancelAllAct();
        }
        else
        {
            user.say("呼呼~好累,里面好像还有个东西没翻出来", 0);
            user.cancelAllAct();
        }
    }
    private void _onNpcSeekTrash(Character user)
    {
        // While the trash is empty or their pack is full, NPCs do nothing but keep their timer
        // running.
        if(m_goods.goodsPack.itemList.Count == 0)
            return;

        if (user.goodsPack.haveEmptySpace == false)
            return;

        ItemGoods itemGoods = _tryGetItemFromTrash();
        if (itemGoods != null)
            m_goods.goodsPack.swap(itemGoods, user.goodsPack);
    }

    /// <summary>
    /// 在垃圾中试着翻找
    /// 每次连续失败将"翻到的概率"减半,以防止垃圾桶永不见底
    /// </summary>
    private ItemGoods _tryGetItemFromTrash()
    {
        // Items are tried in pack order with chances of 40, 20, 10, 5, 2 and 1 against a 0–99
        // roll. After six misses the chance halves to 0 and the search stops, so later items are
        // never reached in one attempt.
        int possibility = 40;
        
        foreach (ItemGoods itemGoods in m_goods.goodsPack.itemList)
        {
            if (Func.RandomNumberRange(0, 99) < possibility)
                return itemGoods;

            possibility /= 2;
            if (possibility < 1)
                return null;
        }
        return null;
    }

    #endregion
}
