using System.Collections.Generic;
using UnityEngine;
using GameLogic;

namespace GameLogic
{
	/// <summary>
	/// 逻辑物件类接口 反馈 判定 效果 任务 均实现过此接口以便对应界面调用
	/// </summary>
	public interface ILogicObject
	{
		/// <summary>
		/// 逻辑类名称
		/// </summary>
		/// <value>The title name.</value>
		string titleName{get;}

		/// <summary>
		/// 一个逻辑表格所需函数字典 每种函数为一个dict
		/// </summary>
		/// <value>The function dict.</value>
		Dictionary<string, FunctionData> functionDict{get;}

		/// <summary>
		/// 一个逻辑表格所需检查项字典 每种检查项为一个dict
		/// </summary>
		/// <value>The condition dict.</value>
		Dictionary<string, ConditionData> conditionDict{get;}
		/// <summary>
		/// 根节点创建函数
		/// </summary>
		/// <returns>The index node.</returns>
		IndexNode<ILogicObject> createIndexNode();
	}
}
