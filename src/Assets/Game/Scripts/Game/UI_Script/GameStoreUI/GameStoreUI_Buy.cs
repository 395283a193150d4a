/*
 * Shows a fixed list of store commodities as pages of item buttons and lets the player buy the
 * last selected one. init wires the buttons, copies the list, splits it into pages through
 * _buildItemList and draws page 0. Page turns only change m_currentPageNum and set
 * m_needUpdatePackUI, and _update does the redraw on the next tick. Clicking an item fills the
 * tips box and stores the item in m_currentItem, which the buy button then charges for. The player
 * pack is opened in init and closed again in OnDestroy.
 */
using System;
using System.Runtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameStoreUI_Buy : GameStoreUIBase
{
	public GameObject objBtnItem;
	public Button uiBtnBuy;
	public Button uiBtnTurnPageLeft;
	public Button uiBtnTurnPageRight;
	public Text uiTextStoreName;
	public Text uiTextPageNum;
	public UI_AdaptiveTextBox uiTextBoxTips;
	public GridLayoutGroup uiGridItem;
	public RectTransform uiGroupTips;

	private int m_currentPageNum = 0;
	private List<TBL_Item> m_commodityList = new List<TBL_Item>();
	/// <summary>
	/// Commodities split into pages by _buildItemList; the outer count is the page count handed to
	/// _updatePageNumUI.
	/// </summary>
	private List<List<TBL_Item>> m_itemList = new List<List<TBL_Item>>();
	private TBL_Item m_currentItem;
	/// <summary>
	/// Set by page turns; _update clears it and rebuilds the current page on the next tick.
	/// </summary>
	private bool m_needUpdatePackUI;
	
	public void init (string titleName, string buyBtnName, List<TBL_Item> commodityList)
	{
		(MainGame.instance.currentStage as GameSceneStage).openPlayerPack();
		
		EventTriggerListener.Get(uiBtnBuy.gameObject).onClick += delegate ()
		{
			this._onBuyBtnClicked();
		};
		EventTriggerListener.Get(uiBtnTurnPageLeft.gameObject).onClick += delegate ()
		{
			this._onTurnPageLeftBtnClicked();
		};
		EventTriggerListener.Get(uiBtnTurnPageRight.gameObject).onClick += delegate ()
		{
			this._onTurnPageRightBtnClicked();
		};

		// A null or empty name keeps whatever label the button already has.
		if (buyBtnName != null && buyBtnName != string.Empty)
		{
			uiBtnBuy.GetComponentInChildren<Text>().text = buyBtnName;
		}
		m_commodityList.AddRange(commodityList);
		uiTextStoreName.text = titleName;
		
		this._buildItemList(m_commodityList, ref m_itemList);
		this.uiGroupTips.gameObject.SetActive(false);
		m_currentPageNum = 0;
		this._updateUI(m_currentPageNum);
	}

	override protected void _update ()
	{
		if (this.m_needUpdatePackUI)
		{
			this.m_needUpdatePackUI = false;
			this._updateUI(this.m_currentPageNum);
		}
	}

	private void _updateUI (int pageNum)
	{
		_clearChildren(uiGridItem.gameObject);
		
		// With no commodities there is no page 0, so the grid stays empty while the page counter
		// is still refreshed.
		if (m_itemList.Count > pageNum)
		{
			_updatePageUI(pageNum, m_itemList[pageNum].Count, objBtnItem, uiGridItem.gameObject, this._onPageUIUpdate);
		}
		
		_updatePageNumUI(pageNum, m_itemList.Count, uiTextPageNum, uiBtnTurnPageLeft.gameObject, uiBtnTurnPageRight.gameObject);
	}

	private void _onPageUIUpdate(int pageNum, int itemIdx, GameObject uiItem)
	{
		// Callback handed to _updatePageUI; it finds the commodity by page and index in
		// m_itemList.
		TBL_Item item = m_itemList[pageNum][itemIdx];
		GameStoreUI_Item itemUI = uiItem.GetComponent<GameStoreUI_Item>();
		
		itemUI.init(item);
		// The delegate captures this item, so each button selects its own entry.
		EventTriggerListener.Get(uiItem).onClick += delegate ()
		{
			this._onItemBtnClicked(item);
		};
	}

	private void _onItemBtnClicked (TBL_Item item)
	{
		if (!uiGroupTips.gameObject.activeSelf)
		{
			uiGroupTips.gameObject.SetActive(true);
		}
		
		UITextData nameText = new UITextData();
		nameText.fontSize = 40;
		nameText.color = Color.black;
		nameText.align = TextAlignment.Center;
		nameText.text = item.Name;
		UITextData descText = new UITextData();
		descText.color = Color.black;
		descText.fontSize = 32;
		descText.text = item.Desc;
		
		List<UITextData> uiTextDataList = new List<UITextData>();
		uiTextDataList.Add(nameText);
		uiTextDataList.Add(descText);
		uiTextDataList.AddRange(this.getItemActDesc(item));
		
		uiTextBoxTips.setText(uiTextDataList, uiTextBoxTips.GetComponent<RectTransform>().sizeDelta.y);
		
		this.m_currentItem = item;
	}

	private void _onBuyBtnClicked ()
	{
		// An ItemId of 0 is treated as no selection and buys nothing.
		if (m_currentItem.ItemId == 0)
		{
			return;
		}
		Player player = GameWorld.Player;
		// Space and money are both checked before anything changes, so a refusal leaves money and
		// pack untouched; space is checked for a single unit.
		if (!player.goodsPack.canAddItem(m_currentItem, 1))
		{
			player.say_system("东西太多拿不下啦!");
			return;
		}
		if (player.money < m_currentItem.Cost)
		{
			player.say_system ("= =!钱不够...");
			return;
		}
		// Cost is subtracted first, then one unit is created in the player's pack.
		player.info.Money.addValue(-m_currentItem.Cost);
		player.goodsPack.create(m_currentItem);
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

	private void OnDestroy ()
	{
		(MainGame.instance.currentStage as GameSceneStage).closePlayerPack();
	}
}
