/*
 * Turns a goods into a shop that both sells to and buys from the player, with random stock that
 * refreshes on a random timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoodsExt_SellShop : GoodsExt_Base
{
    /// <summary>
    /// Game seconds until the next restock. It is set to 2–12 hours at init and 2–18 hours after
    /// each restock; for example, a roll of 5 gives 18000.
    /// </summary>
    private float m_itemListUpdateTimer;
    protected override void _onInit()
    {
        _addAction(SpecialActId.BuyAndSell);
        _addAction(SpecialActId.Manage);

        // Stock is rolled only on a fresh game, so loading a save keeps the stored goods.
        if (!MainGame.instance.isLoadSaveData)
            //添加商品
            _buildSellItemList(m_goods.goodsPack);

        //设置为无限仓储
        m_goods.goodsPack.maxStoreCount = 999;
        //随机出更新时间
        m_itemListUpdateTimer = Func.RandomNumberRange(2, 12) * 3600;
    }
    protected override void _onGameTimeUpdate(float gameDeltaTime)
    {
        var player = GameWorld.Player;
        //不在管理中且玩家不在自己'家',按时间更新商品
        if (m_goods.speciaPlace.userId != player.cId)
        {
            // The timer is frozen while the player holds the special place. Once it expires, it
            // waits until the player is no longer in userList, so stock never changes while the
            // player is at the shop.
            if (m_itemListUpdateTimer <= 0)
            {
                if (m_goods.userList.Contains(GameWorld.Player) == false)
                {
                    //重新群一堆货物录上去
                    _buildSellItemList(m_goods.goodsPack);
                    m_itemListUpdateTimer = Func.RandomNumberRange(2, 18) * 3600;
                }
            }
            else
                m_itemListUpdateTimer -= gameDeltaTime;
        }
    }
    protected override void _onActStart(Action act, Character user)
    {
        GameWorldManager.instance.system.speedUpLock = false;
        if (act.data.ActionId == SpecialActId.BuyAndSell)
        {
            if (user is Player)
            {
                var sellFrame = PrefabFactory.instance.create<GameStoreUI_SellBuy>(DataPathManager.resPrefabLoadPath + "Modules/GameStoreSellBuyFrame");
                sellFrame.init(user.goodsPack, m_goods.goodsPack);
            }
        }
        else if (act.data.ActionId == SpecialActId.Manage)
        {
            _moveToSpecialPlace(user);
        }
    }
    protected override void _onActEnded(Action act, Character user)
    {
        if (act.data.ActionId == SpecialActId.Manage)
            m_goods.notifyUserOnActUpdated();
    }

    private void _buildSellItemList(GoodsPack pack)
    {
        // Empties the pack, then adds 4–14 independent picks, with repeats possible, from items in
        // the goods' store classes, or from every item when that list is empty. Durability starts
        // at 10–100% of the table value and life time at 25–100%.
        pack.clear();

        List<TBL_Item> tblItems = getTblItemsWithClass(m_goods.goodsPack.storeClassList);

        int itemCount = Func.RandomNumberRange(4, 14);
        for (int i = 0; i < itemCount; ++i)
        {
            TBL_Item t = Func.Random(tblItems.ToArray());
            ItemGoods itemGoods = pack.create(t, false);

            //耐久值
            if (t.Durability > 0)
                itemGoods.durability = Func.RandomNumberRange(0.1f, 1f) * t.Durability;
            if (t.Time > 0)
                itemGoods.lifeTime = Func.RandomNumberRange(0.25f, 1f) * t.Time;
        }
    }
}
