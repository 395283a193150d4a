/*
 * Lists a GoodsPack's items in pages and sells the selected item's whole stack for money, limited
 * to the class ids passed to init. init closes the player's own pack panel, wires the buttons,
 * sets a fixed title, builds and draws page 0, and subscribes _onItemUpdate to the pack.
 * onCloseBtnClicked unsubscribes that handler before the base close. Item buttons show a player
 * sell price for sellable classes and the plain cost otherwise, and the sell button is enabled
 * only for sellable items. Pack changes and page turns set m_needUpdatePackUI so that _update
 * redraws on the next tick.
 */
using System;
using System.Runtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameStoreUI_Sell : GameStoreUIBase
{
	public GameObject objBtnItem;
	public Button uiBtnSell;
	public Button uiBtnTurnPageLeft;
	public Button uiBtnTurnPageRight;
	public Text uiTextStoreName;
	public Text uiTextPageNum;
	public UI_AdaptiveTextBox uiTextBoxTips;
	public GridLayoutGroup uiGridItem;
	public RectTransform uiGroupTips;

	private int m_currentPageNum = 0;
	private ItemGoods m_currentItem;
	private GoodsPack m_pack;
	private bool m_needUpdatePackUI;
	/// <summary>
	/// Class ids this store accepts; an empty list accepts every class (see _checkClassId).
	/// </summary>
	private List<int> m_sellClassIdList = new List<int>();
	private List<List<ItemGoods>> m_itemList = new List<List<ItemGoods>>();
	
	public void init (GoodsPack pack, string sellBtnName, List<int> sellClassIdList)
	{
		(MainGame.instance.currentStage as GameSceneStage).closePlayerPack();
		
		EventTriggerListener.Get(uiBtnSell.gameObject).onClick += delegate ()
		{
			this._onSellBtnClicked();
		};
		EventTriggerListener.Get(uiBtnTurnPageLeft.gameObject).onClick += delegate ()
		{
			this._onTurnPageLeftBtnClicked();
		};
		EventTriggerListener.Get(uiBtnTurnPageRight.gameObject).onClick += delegate ()
		{
			this._onTurnPageRightBtnClicked();
		};
		
		m_pack = pack;
		// A null or empty name keeps the button's existing label.
		if (sellBtnName != null && sellBtnName != string.Empty)
		{
			uiBtnSell.GetComponentInChildren<Text>().text = sellBtnName;
		}
		m_sellClassIdList.AddRange(sellClassIdList);
		uiTextStoreName.text = "背包";
		
		this._buildItemList(m_pack.itemList, ref m_itemList);
		this.uiGroupTips.gameObject.SetActive(false);
		m_currentPageNum = 0;
		this._updateUI(m_currentPageNum);

		m_pack.registerEvent(_onItemUpdate, _onItemUpdate, null);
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
	/// Runs on pack changes: it clears a selection that refers to the changed item, rebuilds the
	/// item pages from the pack and flags a redraw.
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
		_clearChildren(uiGridItem.gameObject);
		
		// An empty pack leaves no page 0, so only the page counter is refreshed.
		if (m_itemList.Count > pageNum)
		{
			_updatePageUI(pageNum, m_itemList[pageNum].Count, objBtnItem, uiGridItem.gameObject, this._onPageUIUpdate);
		}
		
		_updatePageNumUI(pageNum, m_itemList.Count, uiTextPageNum, uiBtnTurnPageLeft.gameObject, uiBtnTurnPageRight.gameObject);
	}

	private void _onPageUIUpdate (int pageNum, int itemIdx, GameObject uiItem)
	{
		ItemGoods ig = m_itemList[pageNum][itemIdx];
		GameStoreUI_Item itemUI = uiItem.GetComponent<GameStoreUI_Item>();
		
		// Sellable items show the PlayerSell price; others are drawn with ShowCostType.Visible.
		itemUI.init(ig, this._checkClassId(ig.itemData.ClassId) ? GameStoreUI_Item.ShowCostType.PlayerSell : GameStoreUI_Item.ShowCostType.Visible, m_pack.freshKeepingRate);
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
		// The sell button's interactable state doubles as the sellable flag that _onSellBtnClicked
		// checks.
		this.uiBtnSell.interactable = this._checkClassId(item.itemData.ClassId);
	}

	private void _onSellBtnClicked ()
	{
		// Both a missing selection and a non-sellable one stop the sale.
		if (m_currentItem == null || !this.uiBtnSell.interactable)
		{
			return;
		}

		GameWorldManager gwm = GameWorldManager.instance;
		Player player = gwm.player;
		// The price comes from GameWorldManager for the whole ItemGoods. It is credited, and then
		// the full count is removed from the player's goodsPack, which is not necessarily m_pack.
		float cost = gwm.getItemSellCost(m_currentItem);
		player.info.Money.addValue(cost);
		player.goodsPack.destroy(m_currentItem, m_currentItem.count);
		this.m_currentItem = null;
		this.uiGroupTips.gameObject.SetActive(false);
	}

	public void _onTurnPageLeftBtnClicked ()
	{
		this.m_currentPageNum --;
		this.m_needUpdatePackUI = true;
		this.uiGroupTips.gameObject.SetActive(false);
	}

	public void _onTurnPageRightBtnClicked ()
	{
		this.m_currentPageNum ++;
		this.m_needUpdatePackUI = true;
		this.uiGroupTips.gameObject.SetActive(false);
	}

	private bool _checkClassId (int classId)
	{
		// Example: with {3, 5}, class 5 is sellable and class 4 is not; with an empty list both
		// are.
		return m_sellClassIdList.Count > 0 ? m_sellClassIdList.Contains(classId) : true;
	}

	override public void onCloseBtnClicked ()
	{
		// Releases the same handler pair registered in init before the base close runs.
		m_pack.releaseEvent(_onItemUpdate, _onItemUpdate, null);
		base.onCloseBtnClicked();
	}
}
