/*
 * A store that only sells to the player. Buy opens a purchase window, Manage moves the user to the
 * special place, and ending Manage notifies users that the act changed.
 */
using UnityEngine;

public class GoodsExt_Shop : GoodsExt_Base
{
    protected override void _onInit()
    {
        _addAction(SpecialActId.Buy);
        _addAction(SpecialActId.Manage);
    }
    protected override void _onActStart(Action act, Character user)
    {
        GameWorldManager.instance.system.speedUpLock = false;
        if (act.data.ActionId == SpecialActId.Buy)
        {
            if (user is Player)
            {
                var buyFrame = PrefabFactory.instance.create<GameStoreUI_Buy>(DataPathManager.resPrefabLoadPath + "Modules/GameStoreBuyFrame");
                // The catalogue is the goods' explicit item ids when any are set. Otherwise it is
                // every item in its store classes, or all items if that list is empty too.
                buyFrame.init(
                    m_goods.partName, 
                    m_goods.speciaBtnName, 
                    m_goods.itemIdList.Count > 0 ? getTblItemsWithId(m_goods.itemIdList) : getTblItemsWithClass(m_goods.goodsPack.storeClassList));
            }
        }
        else if (act.data.ActionId == SpecialActId.Manage)
        {
            _moveToSpecialPlace(user);
        }
        else if (act.data.ActionId == SpecialActId.Sell)
        {
            if (user is Player)
            {
                var sellFrame = PrefabFactory.instance.create<GameStoreUI_Sell>(DataPathManager.resPrefabLoadPath + "Modules/GameStoreSellFrame");
                // The sell window is given the player's pack and the goods' store classes.
                sellFrame.init(user.goodsPack, string.Empty, m_goods.goodsPack.storeClassList);
            }
        }
    }
    protected override void _onActEnded(Action act, Character user)
    {
        if(act.data.ActionId == SpecialActId.Manage)
            m_goods.notifyUserOnActUpdated();
    }
}
