/*
 * Contract for objects holding ItemGoods, exposing transform and scene and receiving add, remove
 * and clear calls.
 */
using UnityEngine;

public interface IGoodsPackOwner
{
	Transform transform			{ get; }
	GameScene locatedScene		{ get; }
	void onAddItem(ItemGoods ig, bool isLoadData = false);
	void onRemoveItem(ItemGoods ig);
	void onClearPack();
}
