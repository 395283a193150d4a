/*
 * Displays a GoodsPack as pages of storage slots with the stored items drawn over them, and lets
 * the player use or discard the selected item. Buttons are wired once in _onAwake. init binds a
 * pack, builds the slot pages and item pages, draws page 0 and subscribes _onItemUpdate to the
 * pack's events; clear is the matching teardown that unsubscribes and empties the state. Pack
 * changes and page turns only rebuild data and set m_needUpdatePackUI, and _update redraws the
 * current page on the next tick. close and the close button just hide the panel and leave the pack
 * bound.
 */
using System;
using System.Runtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameStoreUI_Pack : GameStoreUIBase
{
	public GameObject objBtnItem;
	public GameObject objBtnItemSpace;
	public Button uiBtnUse;
	public Button uiBtnDiscard;
	public Button uiBtnTurnPageLeft;
	public Button uiBtnTurnPageRight;
	public Text uiTextStoreName;
	public Text uiTextPageNum;
	public UI_AdaptiveTextBox uiTextBoxTips;
	public GridLayoutGroup uiGridItem;
	public GridLayoutGroup uiGridItemSpace;
	public RectTransform uiGroupTips;

	private GoodsPack m_pack;
	private int m_currentPageNum = 0;
	/// <summary>
	/// Slot count per page, built from maxStoreCount; its length, not the item pages, sets how many
	/// pages exist.
	/// </summary>
	private List<int> m_itemSpaceList = new List<int>();
	private List<List<ItemGoods>> m_itemList = new List<List<ItemGoods>>();
	private ItemGoods m_currentItem;
	private bool m_needUpdatePackUI;

	override protected void _onAwake ()
	{
		EventTriggerListener.Get(uiBtnUse.gameObject).onClick += delegate ()
		{
			this._onUseBtnClicked();
		};
		EventTriggerListener.Get(uiBtnDiscard.gameObject).onClick += delegate ()
		{
			this._onDiscardBtnClicked();
		};
		EventTriggerListener.Get(uiBtnTurnPageLeft.gameObject).onClick += delegate ()
		{
			this._onTurnPageLeftBtnClicked();
		};
		EventTriggerListener.Get(uiBtnTurnPageRight.gameObject).onClick += delegate ()
		{
			this._onTurnPageRightBtnClicked();
		};
	}

	public void init (GoodsPack pack)
	{
		this.uiTextStoreName.text = pack.packName;
		this.m_pack = pack;
		// Slots are laid out from capacity, so a pack with room for several pages shows all of
		// them even when few items are stored.
		this._buildSpaceList(pack.maxStoreCount, ref m_itemSpaceList);
		this._buildItemList(pack.itemList, ref m_itemList);
		this.uiGroupTips.gameObject.SetActive(false);
		this.m_currentPageNum = 0;
		this._updateUI(this.m_currentPageNum);
		
		// _onItemUpdate fills both handler slots so either kind of change rebuilds the list; clear
		// must release the same pair.
		m_pack.registerEvent(_onItemUpdate, _onItemUpdate, null);
	}

	public void open ()
	{
		this.gameObject.SetActive(true);
	}

	public void close ()
	{
		// Dropping the selection and hiding the tips means a reopened panel starts with nothing
		// chosen.
		this.m_currentItem = null;
		this.uiGroupTips.gameObject.SetActive(false);
		this.gameObject.SetActive(false);
	}

	public void clear ()
	{
		m_pack.releaseEvent(_onItemUpdate, _onItemUpdate, null);
		this.m_needUpdatePackUI = false;
		this.m_pack = null;
		this.m_currentPageNum = 0;
		this.m_currentItem = null;
		this.m_itemSpaceList.Clear();
		this.m_itemList.Clear();
	}

	override protected void _update ()
	{
		if (this.m_needUpdatePackUI)
		{
			this.m_needUpdatePackUI = false;
			this._updateUI(this.m_currentPageNum);
		}
	}

	/// <summary>
	/// If the changed item is the selected one, the selection and tips are cleared so Use or
	/// Discard cannot act on it. The item pages are then rebuilt from the pack, and the redraw is
	/// left to _update.
	/// </summary>
	private void _onItemUpdate (ItemGoods ig, int count)
	{
		if (ig == m_currentItem)
		{
			this.m_currentItem = null;
			this.uiGroupTips.gameObject.SetActive(false);
		}

		this._buildItemList(m_pack.itemList, ref m_itemList);
		this.m_needUpdatePackUI = true;
	}

	private void _updateUI (int pageNum)
	{
		// Empty slot backgrounds go into their own grid first, then the items into uiGridItem, so
		// the two layers are rebuilt independently.
		_clearChildren(uiGridItemSpace.gameObject);
		
		if (m_itemSpaceList.Count > pageNum)
		{
			_updatePageUI(pageNum, m_itemSpaceList[pageNum], objBtnItemSpace, uiGridItemSpace.gameObject, null);
		}

		_clearChildren(uiGridItem.gameObject);
		
		if (m_itemList.Count > pageNum)
		{
			_updatePageUI(pageNum, m_itemList[pageNum].Count, objBtnItem, uiGridItem.gameObject, this._onPageUIUpdate);
		}

		// Page count comes from the slot pages: with slots for two pages and items filling only
		// one, the counter still shows two pages.
		_updatePageNumUI(pageNum, m_itemSpaceList.Count, uiTextPageNum, uiBtnTurnPageLeft.gameObject, uiBtnTurnPageRight.gameObject);
	}

	private void _onPageUIUpdate (int pageNum, int itemIdx, GameObject uiItem)
	{
		ItemGoods ig = m_itemList[pageNum][itemIdx];
		GameStoreUI_Item itemUI = uiItem.GetComponent<GameStoreUI_Item>();

		// Shows no price (ShowCostType.Null) and hands over the pack's freshKeepingRate.
		itemUI.init(ig, GameStoreUI_Item.ShowCostType.Null, m_pack.freshKeepingRate);
		EventTriggerListener.Get(uiItem).onClick += delegate ()
		{
			this._onItemBtnClicked(ig);
		};
	}

	private void _onItemBtnClicked (ItemGoods item)
	{
		if (!uiGroupTips.gameObject.activeSelf)
		{
			uiGroupTips.gameObject.SetActive(true);
		}

		UITextData nameText = new UITextData();
		nameText.fontSize = 40;
		nameText.color = Color.black;
		nameText.align = TextAlignment.Center;
		nameText.text = item.itemName;
		UITextData descText = new UITextData();
		descText.color = Color.black;
		descText.fontSize = 32;
		descText.text = item.itemData.Desc;

		List<UITextData> uiTextDataList = new List<UITextData>();
		uiTextDataList.Add(nameText);
		uiTextDataList.Add(descText);
		uiTextDataList.AddRange(this.getItemActDesc(item.itemData));

		uiTextBoxTips.setText(uiTextDataList, uiTextBoxTips.GetComponent<RectTransform>().sizeDelta.y);

		this.m_currentItem = item;
		// Use is enabled only when canUseItem is true; Discard stays available for every item.
		this.uiBtnUse.interactable = item.canUseItem;
	}

	private void _onUseBtnClicked ()
	{
		if (this.m_currentItem == null)
		{
			return;
		}
		// A return code of 0 counts as success and clears the selection; any other code keeps the
		// item selected.
		int errCode = this.m_pack.use(m_currentItem);
		if (errCode == 0)
		{
			this.m_currentItem = null;
			this.uiGroupTips.gameObject.SetActive(false);
		}
	}

	private void _onDiscardBtnClicked ()
	{
		if (this.m_currentItem == null)
		{
			return;
		}
		// discard reports success as a bool; on false the selection stays.
		if (this.m_pack.discard(m_currentItem, null))
		{
			this.m_currentItem = null;
			this.uiGroupTips.gameObject.SetActive(false);
		}
	}

	public void _onTurnPageLeftBtnClicked ()
	{
		this.m_currentPageNum --;
		this.m_needUpdatePackUI = true;
		// Unlike the buy and sell panels, turning a page here also drops the selection, so Use and
		// Discard act only on an item picked from the visible page.
		this.m_currentItem = null;
		this.uiGroupTips.gameObject.SetActive(false);
	}

	public void _onTurnPageRightBtnClicked ()
	{
		this.m_currentPageNum ++;
		this.m_needUpdatePackUI = true;
		this.m_currentItem = null;
		this.uiGroupTips.gameObject.SetActive(false);
	}

	override public void onCloseBtnClicked ()
	{
		this.close();
	}
}
