//特殊行为编号（TBL_Action.ActionId）
public enum Action_ID
{
	/// <summary>
	/// Values are set explicitly and skip 1 and 5 to 7, so reordering members does not renumber
	/// them.
	/// </summary>
	GoodsGive = 2,
	GoodsInstall = 3,
	GoodsUse = 4,
	WakeUp = 8,
	GoToSleep = 9,
}
