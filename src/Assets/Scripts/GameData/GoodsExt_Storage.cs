/*
 * Lets the player move items between their own pack and the goods' pack through a storage window.
 * The window is opened by Tidy, the only action registered.
 */
using UnityEngine;

public class GoodsExt_Storage : GoodsExt_Base
{
    protected override void _onInit()
    {
        _addAction(SpecialActId.Tidy);
    }
    protected override void _onActStart(Action act, Character user)
    {
        GameWorldManager.instance.system.speedUpLock = false;
        // The speed-up lock is cleared for every act, even before the Tidy check.
        if (act.data.ActionId != SpecialActId.Tidy)
            return;

        if (user is Player)
        {
            var storageFrame = PrefabFactory.instance.create<GameStoreUI_Storage>(DataPathManager.resPrefabLoadPath + "Modules/GameStoreStorageFrame");
            storageFrame.init(user.goodsPack, m_goods.goodsPack);
        }
    }
    protected override void _onActEnded(Action act, Character user)
    {
        
    }
}
