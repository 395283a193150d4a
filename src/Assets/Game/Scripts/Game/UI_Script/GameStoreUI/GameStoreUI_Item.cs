/*
 * Fills a store row's text fields for one item, either once from a static item table row or
 * continuously from a live goods instance. The goods overload stores the instance, a freshness
 * multiplier and a cost mode. Update then refreshes the fields every frame from that stored state.
 * Non-perpetual goods refresh durability, remaining time and cost; perpetual goods refresh only a
 * stack count.
 */
using System.Runtime;
using UnityEngine;
using UnityEngine.UI;

public class GameStoreUI_Item : MonoBehaviour
{
	public Text uiTextName;
	public Text uiTextCost;
	public Text uiTextDurability;
	public Text uiTextTime;
	
	private ItemGoods m_itemGoods;
	/// <summary>
	/// Set in the goods init; Null leaves the cost text untouched here and in Update.
	/// </summary>
	private ShowCostType m_showCostType;
	private float m_freshKeepingRate;

	public void init (TBL_Item item)
	{
		// Clearing the goods makes Update return early, so table items keep these one-time values.
		m_itemGoods = null;

		this.uiTextName.text = item.Name;
		if (item.StackNum > 0)
		{
			this.uiTextDurability.text = "x1";
		}
		else
		{
			this.uiTextDurability.text = item.Durability == 0 ? "--" : "100%";
		}
		this.uiTextTime.text = item.Time == 0 ? "--" : GameWorldManager.instance.getTimeRemainingText(item.Time);

		if (this.uiTextCost != null)
		{
			this.uiTextCost.text = item.Cost.ToString();
		}
	}

	public enum ShowCostType
	{
		Null,
		Visible,
		ShopSell,
		PlayerSell
	};

	public void init (ItemGoods ig, ShowCostType showCostType, float freshKeepingRate = 1)
	{
		this.m_itemGoods = ig;
		this.m_freshKeepingRate = freshKeepingRate;
		
		this.uiTextName.text = ig.itemName;
		this.uiTextDurability.text = "--";
		this.uiTextTime.text = "--";

		this.m_showCostType = showCostType;
		// Without a cost text the mode becomes Null, so neither switch writes to the missing
		// field.
		if (this.uiTextCost == null)
		{
			this.m_showCostType = ShowCostType.Null;
		}
		switch (this.m_showCostType)
		{
		case ShowCostType.Visible:
			this.uiTextCost.text = "--";
			break;
		case ShowCostType.ShopSell:
			this.uiTextCost.text = GameWorldManager.instance.getItemBuyCost(ig).ToString();
			break;
		case ShowCostType.PlayerSell:
			this.uiTextCost.text = GameWorldManager.instance.getItemSellCost(ig).ToString();
			break;
		}
	}

	private void Update ()
	{
		if (this.m_itemGoods == null)
		{
			return;
		}
		if (this.m_itemGoods.lifeData.type == LifeData.LifeType.Perpetual)
		{
			if (this.m_itemGoods.itemData.StackNum > 0)
			{
				this.uiTextDurability.text = "x" + this.m_itemGoods.count;
			}
		}
		else
		{
			GameWorldManager Gwm = GameWorldManager.instance;
			if (this.m_itemGoods.itemData.StackNum > 0)
			{
				this.uiTextDurability.text = "x" + this.m_itemGoods.count;
			}
			else
			{
				// Whole-number percent of maximum durability, e.g. 30 of a 40 maximum shows 75%.
				this.uiTextDurability.text = this.m_itemGoods.itemData.Durability == 0 ? "--" : ((int)(this.m_itemGoods.durability / this.m_itemGoods.itemData.Durability * 100) + "%");
			}
			// Remaining life is scaled by the freshness rate first, so a rate of 0.5 shows half
			// the stored lifeTime.
			this.uiTextTime.text = this.m_itemGoods.itemData.Time == 0 ? "--" : Gwm.getTimeRemainingText(this.m_itemGoods.lifeTime * this.m_freshKeepingRate);
	
			switch (this.m_showCostType)
			{
			case ShowCostType.Visible:
				this.uiTextCost.text = "--";
				break;
			case ShowCostType.ShopSell:
				this.uiTextCost.text = GameWorldManager.instance.getItemBuyCost(this.m_itemGoods).ToString();
				break;
			case ShowCostType.PlayerSell:
				this.uiTextCost.text = GameWorldManager.instance.getItemSellCost(this.m_itemGoods).ToString();
				break;
			}
		}
	}
}
