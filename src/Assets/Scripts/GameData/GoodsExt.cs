/*
 * Shared base for components that give a Goods object extra behaviour. init finds the sibling
 * Goods, hooks eight of its events to virtual handlers and then calls _onInit, so subclasses
 * override only the handlers they need. Helpers register special action ids without duplicates,
 * filter the global item table by class or item id, and move a player onto the goods' special
 * place.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoodsExt_Base : MonoBehaviour
{
    /// <summary>
    /// Action ids that subclasses add to the goods' actionIDList and compare against
    /// act.data.ActionId in their act handlers.
    /// </summary>
    public class SpecialActId
    {
        public const int Tidy = 1;
        public const int Buy = 2;
        public const int BuyAndSell = 3;
        public const int Manage = 4;
        public const int Trash = 5;
        public const int SeekTrash = 6;
        public const int Sell = 7;
    }

    protected Goods m_goods;
    
    /// <summary>
    /// Must run before the other members are used. Without a Goods component nothing is subscribed,
    /// m_goods stays null and _onInit is not called.
    /// </summary>
    public void init()
    {
        m_goods = GetComponent<Goods>();
        if (m_goods != null)
        {
            //监听事件
            //---------------------------
            m_goods.onEnterEvent += _onEnter;
            m_goods.onLeaveEvent += _onLeave;
            m_goods.onActStartEvent += _onActStart;
            m_goods.onActEndedEvent += _onActEnded;
            m_goods.onGameTimeUpdateEvent += _onGameTimeUpdate;
            m_goods.onMinuteChangedEvent += _onMinuteChanged;
            m_goods.onAddItemEvent += _onAddItem;
            m_goods.onRemoveEvent += _onRemoveItem;
            //---------------------------

            _onInit();
        }
    }
    protected void _moveToSpecialPlace(Character user)
    {
        m_goods.setCharacterSortingLayer(user, false);
        // Only players play the process animation. Facing is mirrored when the object's x scale is
        // negative, so a flipped object still faces the user correctly.
        if (user is Player)
            user.playAnim(m_goods.speciaPlace.userPlace.processAnim, m_goods.speciaPlace.userPlace.processPos, transform.localScale.x < 0 ? !m_goods.speciaPlace.useFacingRight : m_goods.speciaPlace.useFacingRight, false);
    }
    protected void _addAction(int id)
    {
        if (m_goods.actionIDList.Contains(id))
            return;
        m_goods.actionIDList.Add(id);
    }
    protected List<TBL_Item> getTblItemsWithClass(List<int> classIdList = null)
    {
        List<TBL_Item> tblItems = GameWorldManager.instance.allItems;
        // A null or empty filter returns the shared allItems list itself rather than a copy, so
        // callers must not modify the result; the id filter below works the same way.
        if (classIdList == null || classIdList.Count == 0)
            return tblItems;

        List<TBL_Item> matches = new List<TBL_Item>();
        //检索
        foreach (TBL_Item tblItem in tblItems)
        {
            //检索是否匹配类别
            if (classIdList.Contains(tblItem.ClassId))
                matches.Add(tblItem);
        }

        return matches;
    }
    protected List<TBL_Item> getTblItemsWithId(List<int> idList = null)
    {
        List<TBL_Item> tblItems = GameWorldManager.instance.allItems;
        if (idList == null || idList.Count == 0)
            return tblItems;

        List<TBL_Item> matches = new List<TBL_Item>();
        //检索
        foreach (TBL_Item tblItem in tblItems)
        {
            //检索是否匹配ID
            if (idList.Contains(tblItem.ItemId))
                matches.Add(tblItem);
        }

        return matches;
    }

    #region 子类注入的方法
    protected virtual void _onInit()
    {
    }
    protected virtual void _onEnter(Character user)
    {
    }
    protected virtual void _onLeave(Character user)
    {
        // Default leave handling, which no subclass here overrides. The character is detached and
        // idled, then either the special place or its regular place is freed. Freeing a regular
        // place also drops it from userList and notifies waiting users, and user.onLeaveGoods runs
        // last.
        user.currentEnterGoods = null;
        user.idle();
        m_goods.resetCharacterSortingLayer(user);
        //退出除开是占位特殊放置点的人
        if (m_goods.speciaPlace.userPlace.user == user)
            m_goods.speciaPlace.userPlace.user = null;
        else
        {
            //移除出用户列表
            m_goods.userList.Remove(user);
            //"解放"人物占据的place
            m_goods.findPlace(user).user = null;
            //提示用户空出的位置
            m_goods.notifyUserOnPlaceEmpty();
        }

        //回调物件离开逻辑
        user.onLeaveGoods(m_goods);
    }
    protected virtual void _onActStart(Action act, Character user)
    {
    }
    protected virtual void _onActEnded(Action act, Character user)
    {
    }
    protected virtual void _onGameTimeUpdate(float gameDeltaTime)
    {
    }
    protected virtual void _onMinuteChanged(float addMinute)
    {
    }
    protected virtual void _onAddItem(ItemGoods item)
    {
    }
    protected virtual void _onRemoveItem(ItemGoods item)
    {
    }
    #endregion
}
