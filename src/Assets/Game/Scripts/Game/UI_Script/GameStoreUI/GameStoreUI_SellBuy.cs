/*
 * Runs a shop window that shows the player's pack and a shop's goods storage side by side, each
 * split into pages of item buttons. Clicking an item opens a tips panel with its text and shows
 * Sell for a pack item or Buy for a shop item. Those buttons check space, the accepted goods class
 * and money, adjust the player's money and swap the item between the two GoodsPack objects. Change
 * callbacks registered with both packs rebuild the paged lists at once and set flags that _update
 * uses to redraw each side. init must run first, and onCloseBtnClicked releases the callbacks.
 */
using System;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.UI;

public class GameStoreUI_SellBuy:  GameStoreUIBase {
    public GameObject       objBtnItem      = null;
    public GameObject       objBtnItemSpace = null;
    public Button           uiBtnBuy        = null;
    public Button           uiBtnSell       = null;

    public Text             uiTextStoreName_Pack    = null;
    public Text             uiTextPageNum_Pack      = null;
    public Button           uiBtnTurnPageLeft_Pack  = null;
    public Button           uiBtnTurnPageRight_Pack = null;
    public GridLayoutGroup  uiGridItem_Pack         = null;
    public GridLayoutGroup  uiGridItemSpace_Pack    = null;
    /// <summary>
    /// Zero-based page shown on the pack side; the page buttons change it and _update redraws from
    /// it.
    /// </summary>
    private int m_currentPageNum_Pack               = 0;

    public Text             uiTextStoreName_Storage     = null;
    public Text             uiTextPageNum_Storage       = null;
    public Button           uiBtnTurnPageLeft_Storage   = null;
    public Button           uiBtnTurnPageRight_Storage  = null;
    public GridLayoutGroup  uiGridItem_Storage          = null;
    public GridLayoutGroup  uiGridItemSpace_Storage     = null;
    private int m_currentPageNum_Storage                = 0;

    public RectTransform        uiGroupTips     = null;
    public UI_AdaptiveTextBox   uiTextBoxTips   = null;

    private GoodsPack m_pack_pack       = null;
    private GoodsPack m_pack_storage    = null;

    /// <summary>
    /// Slot count per page for the pack's empty-slot grid, built from maxStoreCount by
    /// _buildSpaceList.
    /// </summary>
    private List<int>           m_itemSpaceList_Pack    = new List<int>();
    /// <summary>
    /// Pack items split into pages and indexed [page][slot] by the per-button callback; rebuilt
    /// from itemList on every pack change.
    /// </summary>
    private List<List<ItemGoods>>   m_itemList_Pack     = new List<List<ItemGoods>>();

    private List<int>           m_itemSpaceList_Storage = new List<int>();
    private List<List<ItemGoods>>   m_itemList_Storage  = new List<List<ItemGoods>>();

    /// <summary>
    /// Item whose tips are open, or null when none; with null the Buy and Sell handlers return at
    /// once.
    /// </summary>
    private ItemGoods m_currentItem     = null;

    /// <summary>
    /// Set by change callbacks and page buttons so that several changes before the next _update
    /// cost only one redraw.
    /// </summary>
    private bool m_needUpdatePackUI     = false;
    private bool m_needUpdateStorageUI  = false;

    /// <summary>
    /// Sets the window up: closes the player's own pack window, hooks the buttons, stores both
    /// packs, builds their page lists and draws page 0 of each side. Change callbacks are
    /// registered last, after the first draw.
    /// </summary>
    public void init(GoodsPack playerPack, GoodsPack goodsStorage) {
        (MainGame.instance.currentStage as GameSceneStage).closePlayerPack();

        EventTriggerListener.Get(uiBtnBuy.gameObject).onClick        += () => this._onBtnBuyClicked();
        EventTriggerListener.Get(uiBtnSell.gameObject).onClick       += () => this._onBtnSellClicked();

        EventTriggerListener.Get(uiBtnTurnPageLeft_Pack.gameObject).onClick  += () => this._onTurnPageLeftBtnClicked_Pack();
        EventTriggerListener.Get(uiBtnTurnPageRight_Pack.gameObject).onClick += () => this._onTurnPageRightBtnClicked_Pack();

        EventTriggerListener.Get(uiBtnTurnPageLeft_Storage.gameObject).onClick  += () => this._onTurnPageLeftBtnClicked_Storage();
        EventTriggerListener.Get(uiBtnTurnPageRight_Storage.gameObject).onClick += () => this._onTurnPageRightBtnClicked_Storage();

        this.uiGroupTips.gameObject.SetActive(false);

        this.m_pack_pack        = playerPack;
        this.m_pack_storage     = goodsStorage;

        this.uiTextStoreName_Pack.text      = "背包";
        this._buildSpaceList(this.m_pack_pack.maxStoreCount, ref this.m_itemSpaceList_Pack);
        this._buildItemList(this.m_pack_pack.itemList, ref this.m_itemList_Pack);
        this._updateUI(this.m_currentPageNum_Pack = 0, true);

        // The storage title comes from its owner cast to Goods; if the owner is not a Goods, the
        // cast yields null and reading partName throws.
        this.uiTextStoreName_Storage.text   = (this.m_pack_storage.owner as Goods).partName;
        this._buildSpaceList(this.m_pack_storage.maxStoreCount, ref this.m_itemSpaceList_Storage);
        this._buildItemList(this.m_pack_storage.itemList, ref this.m_itemList_Storage);
        this._updateUI(this.m_currentPageNum_Storage = 0, false);

        // The same handler is passed for both callbacks registerEvent takes, so either kind of
        // change rebuilds the list; onCloseBtnClicked releases with these same delegates.
        this.m_pack_pack.registerEvent(this._onPlayerPackItemUpdate, this._onPlayerPackItemUpdate);
        this.m_pack_storage.registerEvent(this._onGoodsStorageItemUpdate, this._onGoodsStorageItemUpdate);
    }

    /// <summary>
    /// Redraws only the sides flagged since the last call, clearing each flag before its redraw.
    /// </summary>
    protected override void _update() {
        if (this.m_needUpdatePackUI) {
            this.m_needUpdatePackUI = false;

            this._updateUI(this.m_currentPageNum_Pack, true);
        }

        if (this.m_needUpdateStorageUI) {
            this.m_needUpdateStorageUI = false;

            this._updateUI(this.m_currentPageNum_Storage, false);
        }
    }

    /// <summary>
    /// If the changed item is the one whose tips are open, the tips close and the selection is
    /// dropped, so Buy or Sell cannot act on it afterwards. The page list is rebuilt now, while the
    /// grid redraw waits for _update.
    /// </summary>
    private void _onPlayerPackItemUpdate(ItemGoods ig, int count) {
        if (ig == this.m_currentItem) {
            this.m_currentItem = null;
            this.uiGroupTips.gameObject.SetActive(false);
        }

        this._buildItemList(this.m_pack_pack.itemList, ref this.m_itemList_Pack);
        this.m_needUpdatePackUI = true;
    }

    /// <summary>
    /// Same as the pack callback, for the shop storage side.
    /// </summary>
    private void _onGoodsStorageItemUpdate(ItemGoods ig, int count) {
        if (ig == this.m_currentItem) {
            this.m_currentItem = null;
            this.uiGroupTips.gameObject.SetActive(false);
        }

        this._buildItemList(this.m_pack_storage.itemList, ref this.m_itemList_Storage);
        this.m_needUpdateStorageUI = true;
    }

    /// <summary>
    /// Redraws one side: picks that side's widgets and lists, clears the grids and refills them for
    /// pageNum. The Count &gt; pageNum checks keep a page past the end from indexing out of range;
    /// with 2 item pages and pageNum 2 the item grid is simply left empty.
    /// </summary>
    private void _updateUI(int pageNum, bool isPack) {
        GridLayoutGroup     uiGridItem      = isPack ? this.uiGridItem_Pack : this.uiGridItem_Storage;
        GridLayoutGroup     uiGridItemSpace = isPack ? this.uiGridItemSpace_Pack : this.uiGridItemSpace_Storage;
        List<int>           itemSpaceList   = isPack ? this.m_itemSpaceList_Pack : this.m_itemSpaceList_Storage;
        List<List<ItemGoods>>   itemList    = isPack ? this.m_itemList_Pack : this.m_itemList_Storage;
        Text                uiTextPageNum   = isPack ? this.uiTextPageNum_Pack : this.uiTextPageNum_Storage;
        Button              uiBtnTurnLeft   = isPack ? this.uiBtnTurnPageLeft_Pack : this.uiBtnTurnPageLeft_Storage;
        Button              uiBtnTurnRight  = isPack ? this.uiBtnTurnPageRight_Pack : this.uiBtnTurnPageRight_Storage;
        // The explicit delegate construction gives the conditional a type; two bare method groups
        // cannot serve as its operands.
        GameStoreUIBase.onPageUIUpdate onPageUIUpdate   = isPack ? new GameStoreUIBase.onPageUIUpdate(this._onPageUIUpdate_Pack) : this._onPageUIUpdate_Storage;

        if (isPack) {
            this._clearChildren(uiGridItemSpace.gameObject);
            if (itemSpaceList.Count > pageNum) {
                this._updatePageUI(pageNum, itemSpaceList[pageNum], this.objBtnItemSpace, uiGridItemSpace.gameObject, null);
            }

            this._updatePageNumUI(pageNum, itemSpaceList.Count, uiTextPageNum, uiBtnTurnLeft.gameObject, uiBtnTurnRight.gameObject);
        }
        else {
            // The storage side draws no empty-slot grid here, and its page count comes from the
            // number of item pages, not slot pages.
            this._updatePageNumUI(pageNum, this.m_itemList_Storage.Count, uiTextPageNum, uiBtnTurnLeft.gameObject, uiBtnTurnRight.gameObject);
        }

        this._clearChildren(uiGridItem.gameObject);
        if (itemList.Count > pageNum) {
            this._updatePageUI(pageNum, itemList[pageNum].Count, this.objBtnItem, uiGridItem.gameObject, onPageUIUpdate);
        }
    }

    /// <summary>
    /// Called for each item button made on a pack page. Items whose class the shop accepts show a
    /// PlayerSell cost, others show Visible.
    /// </summary>
    private void _onPageUIUpdate_Pack(int pageNum, int itemIdx, GameObject uiItem) {
        var ig          = this.m_itemList_Pack[pageNum][itemIdx];
        var uiItemScript= uiItem.GetComponent<GameStoreUI_Item>();

        uiItemScript.init(ig
                        , this.m_pack_storage.checkGoodsClass(ig.itemData.ClassId) ? GameStoreUI_Item.ShowCostType.PlayerSell : GameStoreUI_Item.ShowCostType.Visible  
                        , this.m_pack_pack.freshKeepingRate);
        // The lambda captures this item; the button is new on each redraw because the grid is
        // cleared first.
        EventTriggerListener.Get(uiItem).onClick += () => this._onItemBtnClicked_Pack(ig);
    }

    private void _onPageUIUpdate_Storage(int pageNum, int itemIdx, GameObject uiItem) {
        var ig          = this.m_itemList_Storage[pageNum][itemIdx];
        var uiItemScript= uiItem.GetComponent<GameStoreUI_Item>();

        // Shop items always show ShopSell, with the storage's freshness rate.
        uiItemScript.init(ig
                        , GameStoreUI_Item.ShowCostType.ShopSell 
                        , this.m_pack_storage.freshKeepingRate);
        EventTriggerListener.Get(uiItem).onClick += () => this._onItemBtnClicked_Storage(ig);
    }

    private void _onItemBtnClicked_Pack(ItemGoods item) {
        this._updateTipsUI(item, true);
    }

    private void _onItemBtnClicked_Storage(ItemGoods item) {
        this._updateTipsUI(item, false);
    }

    /// <summary>
    /// Fills the tips box with the name in 40-point centred black text, the description in
    /// 32-point, then the action lines from getItemActDesc, fitted to the box's current height. It
    /// then records the item as selected and shows exactly one of Sell (pack item) or Buy (shop
    /// item).
    /// </summary>
    private void _updateTipsUI(ItemGoods item, bool isPack) {
        if (!this.uiGroupTips.gameObject.activeSelf) {
            this.uiGroupTips.gameObject.SetActive(true);
        }

        var textTitle = new UITextData {
            fontSize    = 40,
            color       = Color.black,
            align       = TextAlignment.Center,
            text        = item.itemName
        };

        var textDesc    = new UITextData {
            color       = Color.black,
            fontSize    = 32,
            text        = item.itemData.Desc
        };

        var textList = new List<UITextData>();
        textList.Add(textTitle);
        textList.Add(textDesc);
        textList.AddRange(this.getItemActDesc(item.itemData));
        this.uiTextBoxTips.setText(textList, this.uiTextBoxTips.GetComponent<RectTransform>().sizeDelta.y);

        this.m_currentItem = item;

        if (isPack) {
            this.uiBtnSell.gameObject.SetActive(true);
            this.uiBtnBuy.gameObject.SetActive(false);
        }    
        else {
            this.uiBtnSell.gameObject.SetActive(false);
            this.uiBtnBuy.gameObject.SetActive(true);
        }
    }

    // 购买物品
    private void _onBtnBuyClicked() {
        // Buy moves the selected shop item into the pack. Checks run in order: something selected,
        // the pack can take the item's full count, and the player can pay getItemBuyCost. Any
        // failure speaks a system message and changes nothing.
        if (this.m_currentItem == null) {
            return;
        }
        if (!this.m_pack_pack.canAddItem(this.m_currentItem.itemData, this.m_currentItem.count)) {
            GameWorld.Player.say_system("东西太多拿不下啦!");
            return;
        }

        var mgr     = GameWorldManager.instance;
        var player  = mgr.player;

        var buyCost = mgr.getItemBuyCost(this.m_currentItem);
        if (player.money < buyCost) {
            player.say_system("= =!钱不够...");
            return;
        }

        // Money is taken before the swap from storage to pack; with 100 money and a cost of 30,
        // the player ends with 70 and the item.
        player.info.Money.addValue(- buyCost, false);
        this.m_pack_storage.swap(this.m_currentItem, this.m_pack_pack);

        // Clearing the selection stops a second click from acting on the same item.
        this.m_currentItem = null;
        this.uiGroupTips.gameObject.SetActive(false);
    }

    // 出售物品
    private void _onBtnSellClicked() {
        // Sell needs the shop to accept the item's goods class and to have an empty slot. Only
        // then is getItemSellCost added to the player's money and the item swapped into storage.
        if (this.m_currentItem == null) {
            return;
        }
        if (!this.m_pack_storage.checkGoodsClass(this.m_currentItem.itemData.ClassId)) {
            GameWorld.Player.say_system("这家店不收这个...");
            return;
        }

        if (!this.m_pack_storage.haveEmptySpace) {
            GameWorld.Player.say_system("店主说今天不收了,改日再来卖吧");
            return;
        }

        var mgr     = GameWorldManager.instance;
        var player  = mgr.player;

        player.info.Money.addValue(mgr.getItemSellCost(this.m_currentItem), false);
        this.m_pack_pack.swap(this.m_currentItem,this.m_pack_storage);

        this.m_currentItem = null;
        this.uiGroupTips.gameObject.SetActive(false);
    }

    private void _onTurnPageLeftBtnClicked_Pack() {
        // Turning a pack page drops the selection only while Sell is visible, that is, when the
        // selected item came from the pack side; a shop selection stays open.
        this.m_currentPageNum_Pack--;
        this.m_needUpdatePackUI     = true;
        if (this.uiBtnSell.isActiveAndEnabled) {
            this.m_currentItem          = null;
            this.uiGroupTips.gameObject.SetActive(false);
        }
    }

    private void _onTurnPageRightBtnClicked_Pack() {
        this.m_currentPageNum_Pack++;
        this.m_needUpdatePackUI     = true;
        if (this.uiBtnSell.isActiveAndEnabled) {
            this.m_currentItem          = null;
            this.uiGroupTips.gameObject.SetActive(false);
        }
    }

    private void _onTurnPageLeftBtnClicked_Storage() {
        // Mirrors the pack page buttons, dropping the selection only while Buy (a shop-side
        // selection) is visible.
        this.m_currentPageNum_Storage--;
        this.m_needUpdateStorageUI  = true;
        if (this.uiBtnBuy.isActiveAndEnabled) {
            this.m_currentItem          = null;
            this.uiGroupTips.gameObject.SetActive(false);
        }
    }

    private void _onTurnPageRightBtnClicked_Storage() {
        this.m_currentPageNum_Storage++;
        this.m_needUpdateStorageUI  = true;
        if (this.uiBtnBuy.isActiveAndEnabled) {
            this.m_currentItem          = null;
            this.uiGroupTips.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Releases both change callbacks with the delegates init registered, before the base close
    /// runs.
    /// </summary>
    public override void onCloseBtnClicked() {
        this.m_pack_pack.releaseEvent(this._onPlayerPackItemUpdate, this._onPlayerPackItemUpdate);
        this.m_pack_storage.releaseEvent(this._onGoodsStorageItemUpdate, this._onGoodsStorageItemUpdate);

        base.onCloseBtnClicked();
    }
}
