/*
 * A trash panel that lists the user's pack items page by page and moves a selected item into a
 * second pack. init wires the buttons, builds the slot and item page lists from the user pack,
 * draws page 0 and subscribes to the user pack's add and remove events, which onCloseBtnClicked
 * releases. Pack changes and page turns only set m_needUpdatePackUI, and _update redraws the
 * current page on the next tick. Clicking an item fills the tips box and stores m_currentItem,
 * which the trash button then moves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameStoreUI_Trash : GameStoreUIBase
{
	public GameObject objBtnItem;

	public GameObject objBtnItemSpace;

	public Button uiBtnTrash;

	public Button uiBtnTurnPageLeft;

	public Button uiBtnTurnPageRight;

	public Text uiTextStoreName;

	public Text uiTextPageNum;

	public UI_AdaptiveTextBox uiTextBoxTips;

	public GridLayoutGroup uiGridItem;

	public GridLayoutGroup uiGridItemSpace;

	public RectTransform uiGroupTips;

	private List<int> m_itemSpaceList = new List<int>();

	private List<List<ItemGoods>> m_itemList = new List<List<ItemGoods>>();

	private GoodsPack m_userPack;

	private GoodsPack m_pack;

	private int m_currentPageNum;

	private ItemGoods m_currentItem;

	private bool m_needUpdatePackUI;

	/// <summary>
	/// Each call adds another handler to the three buttons and another pack subscription, so it is
	/// meant to run once per panel.
	/// </summary>
	public void init(GoodsPack pack, GoodsPack userPack)
	{
		(MainGame.instance.currentStage as GameSceneStage).closePlayerPack();
		EventTriggerListener.Get(this.uiBtnTrash.gameObject).onClick += delegate()
		{
			this._onTrashBtnClicked();
		};
		EventTriggerListener.Get(this.uiBtnTurnPageLeft.gameObject).onClick += delegate()
		{
			this._onTurnPageLeftBtnClicked();
		};
		EventTriggerListener.Get(this.uiBtnTurnPageRight.gameObject).onClick += delegate()
		{
			this._onTurnPageRightBtnClicked();
		};
		this.uiTextStoreName.text = "背包";
		this.m_userPack = userPack;
		this.m_pack = pack;
		// m_itemSpaceList holds one slot count per page, derived from the user pack's capacity;
		// its Count is the page total shown by the page-number UI.
		this._buildSpaceList(this.m_userPack.maxStoreCount, ref this.m_itemSpaceList);
		base._buildItemList<ItemGoods>(this.m_userPack.itemList, ref this.m_itemList);
		this.uiGroupTips.gameObject.SetActive(false);
		this.m_currentPageNum = 0;
		this._updateUI(this.m_currentPageNum);
		// The same method handles both add and remove; the matching delegates are passed to
		// releaseEvent on close.
		this.m_userPack.registerEvent(new GoodsPack.onAddItem(this._onItemUpdate), new GoodsPack.onRemoveItem(this._onItemUpdate), null);
	}

	protected override void _update()
	{
		if (this.m_needUpdatePackUI)
		{
			this.m_needUpdatePackUI = false;
			this._updateUI(this.m_currentPageNum);
		}
	}

	/// <summary>
	/// The page lists are rebuilt at once but drawing is deferred through the flag, so several
	/// changes in one frame cause one redraw. If the changed item is the selected one, the
	/// selection is dropped so the trash button cannot act on it.
	/// </summary>
	private void _onItemUpdate(ItemGoods ig, int count)
	{
		if (ig == this.m_currentItem)
		{
			this.m_currentItem = null;
			this.uiGroupTips.gameObject.SetActive(false);
		}
		base._buildItemList<ItemGoods>(this.m_userPack.itemList, ref this.m_itemList);
		this.m_needUpdatePackUI = true;
	}

	private void _updateUI(int pageNum)
	{
		base._clearChildren(this.uiGridItemSpace.gameObject);
		// Pages past the end of either list are skipped; for example, an empty pack has slot pages
		// but no item page.
		if (this.m_itemSpaceList.Count > pageNum)
		{
			base._updatePageUI(pageNum, this.m_itemSpaceList[pageNum], this.objBtnItemSpace, this.uiGridItemSpace.gameObject, null);
		}
		base._clearChildren(this.uiGridItem.gameObject);
		if (this.m_itemList.Count > pageNum)
		{
			base._updatePageUI(pageNum, this.m_itemList[pageNum].Count, this.objBtnItem, this.uiGridItem.gameObject, new GameStoreUIBase.onPageUIUpdate(this._onPageUIUpdate));
		}
		base._updatePageNumUI(pageNum, this.m_itemSpaceList.Count, this.uiTextPageNum, this.uiBtnTurnPageLeft.gameObject, this.uiBtnTurnPageRight.gameObject);
	}

	private void _onPageUIUpdate(int pageNum, int itemIdx, GameObject uiItem)
	{
		ItemGoods item = this.m_itemList[pageNum][itemIdx];
		GameStoreUI_Item itemUI = uiItem.GetComponent<GameStoreUI_Item>();
		itemUI.init(item, GameStoreUI_Item.ShowCostType.Null, this.m_pack.freshKeepingRate);
		EventTriggerListener.Get(uiItem).onClick += delegate()
		{
			// The handler captures the item itself rather than its index, so a later rebuild of
			// m_itemList does not change what the click selects.
			this._onItemBtnClicked(item);
		};
	}

	private void _onItemBtnClicked(ItemGoods item)
	{
		if (!this.uiGroupTips.gameObject.activeSelf)
		{
			this.uiGroupTips.gameObject.SetActive(true);
		}
		UITextData nameText = new UITextData
		{
			fontSize = 40,
			color = Color.black,
			align = TextAlignment.Center,
			text = item.itemName
		};
		UITextData descText = new UITextData();
		descText.color = Color.black;
		descText.fontSize = 32;
		descText.text = item.itemData.Desc;
		List<UITextData> list = new List<UITextData>();
		list.Add(nameText);
		list.Add(descText);
		list.AddRange(base.getItemActDesc(item.itemData));
		this.uiTextBoxTips.setText(list, this.uiTextBoxTips.GetComponent<RectTransform>().sizeDelta.y);
		this.m_currentItem = item;
	}

	private void _onTrashBtnClicked()
	{
		if (this.m_currentItem == null)
		{
			return;
		}
		// Fullness is checked on the trash pack, not on the user pack.
		if (!this.m_pack.haveEmptySpace)
		{
			GameWorld.Player.say_system("垃圾桶塞满了...");
			return;
		}
		// The item is kept in a local so durability is still reduced on the moved item even if the
		// swap's events clear m_currentItem.
		ItemGoods currentItem = this.m_currentItem;
		this.m_userPack.swap(this.m_currentItem, this.m_pack);
		if (currentItem.itemData.Durability > 0f)
		{
			// Items with durability lose a fifth of their current value, e.g. 50 becomes 40; items
			// whose data durability is 0 are left unchanged.
			currentItem.durability *= 0.8f;
		}
		this.m_currentItem = null;
		this.uiGroupTips.gameObject.SetActive(false);
	}

	public void _onTurnPageLeftBtnClicked()
	{
		// Only marks the page dirty; the selection and tips are cleared because they belong to the
		// old page.
		this.m_currentPageNum--;
		this.m_needUpdatePackUI = true;
		this.m_currentItem = null;
		this.uiGroupTips.gameObject.SetActive(false);
	}

	public void _onTurnPageRightBtnClicked()
	{
		this.m_currentPageNum++;
		this.m_needUpdatePackUI = true;
		this.m_currentItem = null;
		this.uiGroupTips.gameObject.SetActive(false);
	}

	public override void onCloseBtnClicked()
	{
		// Unsubscribing before the base close keeps later pack events from reaching this panel.
		this.m_userPack.releaseEvent(new GoodsPack.onAddItem(this._onItemUpdate), new GoodsPack.onRemoveItem(this._onItemUpdate), null);
		base.onCloseBtnClicked();
	}
}
