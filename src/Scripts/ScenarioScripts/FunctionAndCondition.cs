/*
 * Declares the contract by which a function or condition reports which kind of argument input it
 * expects, and turns a raw value string into a ValueArgs, alongside the enum of those input kinds.
 */
namespace GameLogic
{
	/// <summary>
	/// 函数及判定基类接口
	/// </summary>
	public interface IArgsOwner
	{
		ArgsInputType argsInputType{get;}
		ValueArgs buildValueArgs (string valueStr);
	}

	/// <summary>
	/// 参数输入类型
	/// </summary>
	public enum ArgsInputType
	{
		Null,
		Bool,
		Int,
		Minus,
		UInt,
		Double,
		String,
		Ratio,
		Hour,
		Minute,
		Dropdown,
		DropdownRange,
		TimeRange,
		IntRange,
		UIntRange,
		DoubleRange,
		RatioRange,
		Season,
		Event,
		Scene,
		Goods,
		GoodsClass,
		GoodsIndex,
		Action,
		ActionClass,
		ActionLevel,
		Buff,
		BuffClass,
		BuffLevel,
		BuffCount,
		Item,
		ItemClass,
		Condition,
	}
}
