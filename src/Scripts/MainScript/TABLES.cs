using System;
using UnityEngine;

#pragma warning disable 0219


///<summary>
///	条件逻辑  由与逻辑和或逻辑和取反逻辑组合而成
///		与逻辑为一行所有单体Condition均为true则整行为true
///		或逻辑为取消一行，多行之间为或逻辑 只要其中一行为true则整个逻辑为true
///		取反逻辑为将上一行的与逻辑取反，取反前上一行Condition的组合需为与逻辑
///</summary>
public struct TBL_ConditionFunction
{
	///<summary>
	/// 取反
	/// </summary>
	[FlagsAttribute]
	public enum FlagMask
	{
		///<summary>
		///子条件
		/// </summary>
		SubCondition = 1<<0,
		
		///<summary>
		///取反判定
		/// </summary>
		InversionJudgment = 1<<1,
		
	}

	///<summary>
	///	ID
	///</summary>
	public int Id;
	///<summary>
	///	名称
	///</summary>
	public string Name;
	///<summary>
	///	Condition1主条件 对应ConditionFunction.xlsx中ConditionArray表
	///</summary>
	public int MainCon1;
	///<summary>
	///	Condition1子条件 对应ConditionFunction.xlsx中ParameterArray表
	///</summary>
	public int SubCon1;
	///<summary>
	///	Condition1最小值
	///</summary>
	public float MinValue1;
	///<summary>
	///	Condition1最大值
	///</summary>
	public float MaxValue1;
	///<summary>
	///	Condition1额外参数用于计算随机数随机值
	///</summary>
	public int ExtraValue1;
	///<summary>
	///	Condition1额外随机数随机的最小值
	///</summary>
	public float ExtraMin1;
	///<summary>
	///	Condition1额外随机数随机的最大值
	///</summary>
	public float ExtraMax1;
	///<summary>
	///	Condition1Flag
	///</summary>
	public int Flag1;
	///<summary>
	///	Condition2主条件 对应ConditionFunction.xlsx中ConditionArray表
	///</summary>
	public int MainCon2;
	///<summary>
	///	Condition2子条件 对应ConditionFunction.xlsx中ParameterArray表
	///</summary>
	public int SubCon2;
	///<summary>
	///	Condition2最小值
	///</summary>
	public float MinValue2;
	///<summary>
	///	Condition2最大值
	///</summary>
	public float MaxValue2;
	///<summary>
	///	Condition2额外参数用于计算随机数随机值
	///</summary>
	public int ExtraValue2;
	///<summary>
	///	Condition2额外随机数随机的最小值
	///</summary>
	public float ExtraMin2;
	///<summary>
	///	Condition2额外随机数随机的最大值
	///</summary>
	public float ExtraMax2;
	///<summary>
	///	Condition2Flag
	///</summary>
	public int Flag2;
	///<summary>
	///	Condition3主条件 对应ConditionFunction.xlsx中ConditionArray表
	///</summary>
	public int MainCon3;
	///<summary>
	///	Condition3子条件 对应ConditionFunction.xlsx中ParameterArray表
	///</summary>
	public int SubCon3;
	///<summary>
	///	Condition3最小值
	///</summary>
	public float MinValue3;
	///<summary>
	///	Condition3最大值
	///</summary>
	public float MaxValue3;
	///<summary>
	///	Condition3额外参数用于计算随机数随机值
	///</summary>
	public int ExtraValue3;
	///<summary>
	///	Condition3额外随机数随机的最小值
	///</summary>
	public float ExtraMin3;
	///<summary>
	///	Condition3额外随机数随机的最大值
	///</summary>
	public float ExtraMax3;
	///<summary>
	///	Condition3Flag
	///</summary>
	public int Flag3;
	///<summary>
	///	Condition4主条件 对应ConditionFunction.xlsx中ConditionArray表
	///</summary>
	public int MainCon4;
	///<summary>
	///	Condition4子条件 对应ConditionFunction.xlsx中ParameterArray表
	///</summary>
	public int SubCon4;
	///<summary>
	///	Condition4最小值
	///</summary>
	public float MinValue4;
	///<summary>
	///	Condition4最大值
	///</summary>
	public float MaxValue4;
	///<summary>
	///	Condition4额外参数用于计算随机数随机值
	///</summary>
	public int ExtraValue4;
	///<summary>
	///	Condition4额外随机数随机的最小值
	///</summary>
	public float ExtraMin4;
	///<summary>
	///	Condition4额外随机数随机的最大值
	///</summary>
	public float ExtraMax4;
	///<summary>
	///	Condition4Flag
	///</summary>
	public int Flag4;
}

public struct TBL_Event
{
	///<summary>
	/// 随机取一个True结果
	/// </summary>
	[FlagsAttribute]
	public enum FlagMask
	{
		///<summary>
		///随机True逻辑
		/// </summary>
		RandomOneTrueResult = 1<<0,
		
		///<summary>
		///任意结果为True时 隐藏默认结果
		/// </summary>
		AnyResultTrueHideDefaultResult = 1<<1,
		
	}

	///<summary>
	///	ID
	///</summary>
	public int EventId;
	///<summary>
	///	策划备注
	///</summary>
	public string Name;
	///<summary>
	///	前提条件
	///</summary>
	public string ConId;
	///<summary>
	///	显示方式
	///</summary>
	public int ShowType;
	///<summary>
	///	触发时点
	///</summary>
	public int TriggerTime;
	///<summary>
	///	触发率
	///</summary>
	public int Proportion;
	///<summary>
	///	触发优先级
	///</summary>
	public int Priority;
	///<summary>
	///	图片
	///</summary>
	public string ImageName;
	///<summary>
	///	正文
	///</summary>
	public string MainText;
	///<summary>
	///	判定条件1_1
	///</summary>
	public int EndCon1_1;
	///<summary>
	///	判定条件1_2
	///</summary>
	public int EndCon1_2;
	///<summary>
	///	判定条件1_3
	///</summary>
	public int EndCon1_3;
	///<summary>
	///	选项1名称
	///</summary>
	public string EndName1;
	///<summary>
	///	选项1描述
	///</summary>
	public string EndText1;
	///<summary>
	///	效果条件1_1
	///</summary>
	public int EndEffect1_1;
	///<summary>
	///	效果条件1_2
	///</summary>
	public int EndEffect1_2;
	///<summary>
	///	效果条件1_3
	///</summary>
	public int EndEffect1_3;
	///<summary>
	///	与人物反馈逻辑1
	///</summary>
	public int EndReAction1;
	///<summary>
	///	判定条件2_1
	///</summary>
	public int EndCon2_1;
	///<summary>
	///	判定条件2_2
	///</summary>
	public int EndCon2_2;
	///<summary>
	///	判定条件2_3
	///</summary>
	public int EndCon2_3;
	///<summary>
	///	选项2名称
	///</summary>
	public string EndName2;
	///<summary>
	///	选项2描述
	///</summary>
	public string EndText2;
	///<summary>
	///	效果条件2_1
	///</summary>
	public int EndEffect2_1;
	///<summary>
	///	效果条件2_2
	///</summary>
	public int EndEffect2_2;
	///<summary>
	///	效果条件2_3
	///</summary>
	public int EndEffect2_3;
	///<summary>
	///	与人物反馈逻辑2
	///</summary>
	public int EndReAction2;
	///<summary>
	///	判定条件3_1
	///</summary>
	public int EndCon3_1;
	///<summary>
	///	判定条件3_2
	///</summary>
	public int EndCon3_2;
	///<summary>
	///	判定条件3_3
	///</summary>
	public int EndCon3_3;
	///<summary>
	///	选项3名称
	///</summary>
	public string EndName3;
	///<summary>
	///	选项3描述
	///</summary>
	public string EndText3;
	///<summary>
	///	效果条件3_1
	///</summary>
	public int EndEffect3_1;
	///<summary>
	///	效果条件3_2
	///</summary>
	public int EndEffect3_2;
	///<summary>
	///	效果条件3_3
	///</summary>
	public int EndEffect3_3;
	///<summary>
	///	与人物反馈逻辑3
	///</summary>
	public int EndReAction3;
	///<summary>
	///	图标
	///</summary>
	public string Icon;
	///<summary>
	///	创作者
	///</summary>
	public string Author;
}

public struct TBL_EventList
{
	///<summary>
	///	MainId
	///</summary>
	public int MainId;
	///<summary>
	///	列表名称
	///</summary>
	public string Name;
	///<summary>
	///	EventId0
	///</summary>
	public int EventId0;
	///<summary>
	///	EventId1
	///</summary>
	public int EventId1;
	///<summary>
	///	EventId2
	///</summary>
	public int EventId2;
	///<summary>
	///	EventId3
	///</summary>
	public int EventId3;
	///<summary>
	///	EventId4
	///</summary>
	public int EventId4;
	///<summary>
	///	EventId5
	///</summary>
	public int EventId5;
	///<summary>
	///	EventId6
	///</summary>
	public int EventId6;
	///<summary>
	///	EventId7
	///</summary>
	public int EventId7;
	///<summary>
	///	EventId8
	///</summary>
	public int EventId8;
	///<summary>
	///	EventId9
	///</summary>
	public int EventId9;
	///<summary>
	///	EventId10
	///</summary>
	public int EventId10;
	///<summary>
	///	EventId11
	///</summary>
	public int EventId11;
	///<summary>
	///	EventId12
	///</summary>
	public int EventId12;
	///<summary>
	///	EventId13
	///</summary>
	public int EventId13;
	///<summary>
	///	EventId14
	///</summary>
	public int EventId14;
}

public struct TBL_HumanAgeRate
{
	///<summary>
	///	Age
	///</summary>
	public int Age;
	///<summary>
	///	Constitution
	///</summary>
	public float ConstitutionRate;
	///<summary>
	///	Wisdom
	///</summary>
	public float WisdomRate;
	///<summary>
	///	Charisma
	///</summary>
	public float CharismaRate;
	///<summary>
	///	ConstitutionStar1
	///</summary>
	public float ConstitutionStar1;
	///<summary>
	///	ConstitutionStar2
	///</summary>
	public float ConstitutionStar2;
	///<summary>
	///	ConstitutionStar3
	///</summary>
	public float ConstitutionStar3;
	///<summary>
	///	ConstitutionStar4
	///</summary>
	public float ConstitutionStar4;
	///<summary>
	///	ConstitutionStar5
	///</summary>
	public float ConstitutionStar5;
	///<summary>
	///	WisdomStar1
	///</summary>
	public float WisdomStar1;
	///<summary>
	///	WisdomStar2
	///</summary>
	public float WisdomStar2;
	///<summary>
	///	WisdomStar3
	///</summary>
	public float WisdomStar3;
	///<summary>
	///	WisdomStar4
	///</summary>
	public float WisdomStar4;
	///<summary>
	///	WisdomStar5
	///</summary>
	public float WisdomStar5;
	///<summary>
	///	CharismaStar1
	///</summary>
	public float CharismaStar1;
	///<summary>
	///	CharismaStar2
	///</summary>
	public float CharismaStar2;
	///<summary>
	///	CharismaStar3
	///</summary>
	public float CharismaStar3;
	///<summary>
	///	CharismaStar4
	///</summary>
	public float CharismaStar4;
	///<summary>
	///	CharismaStar5
	///</summary>
	public float CharismaStar5;
	///<summary>
	///	Aside Text
	///</summary>
	public string AsideText;
}

public struct TBL_HumanRealTimeUpdater
{
	///<summary>
	///	Updater ID
	///</summary>
	public int Id;
	///<summary>
	///	Desc
	///</summary>
	public string Desc;
	///<summary>
	///	检测频率
	///</summary>
	public int CheckFrequency;
	///<summary>
	///	条件
	///</summary>
	public int ConId;
	///<summary>
	///	对应BuffId
	///</summary>
	public int BuffId;
	///<summary>
	///	Buff层数效果
	///</summary>
	public int BuffCount;
	///<summary>
	///	效果
	///</summary>
	public int Effect;
}

public struct TBL_Item
{
	///<summary>
	///	物品ID
	///</summary>
	public int ItemId;
	///<summary>
	///	ItemName
	///</summary>
	public string Name;
	///<summary>
	///	分类
	///</summary>
	public int ClassId;
	///<summary>
	///	开销（ Gold
	///</summary>
	public int Cost;
	///<summary>
	///	叠加数
	///</summary>
	public int StackNum;
	///<summary>
	///	耐用度（道具如果是装备， 耐久度为100％）
	///</summary>
	public float Durability;
	///<summary>
	///	Time
	///</summary>
	public float Time;
	///<summary>
	///	对应人物动作
	///</summary>
	public int ActionId;
	///<summary>
	///	对应人物属性
	///</summary>
	public int AttributeId;
	///<summary>
	///	对应特殊状态
	///</summary>
	public int BuffId;
	///<summary>
	///	道具Flag
	///</summary>
	public int Flag;
	///<summary>
	///	描述
	///</summary>
	public string Desc;
}

public struct TBL_Reaction
{
	///<summary>
	/// 主要性格
	/// </summary>
	[FlagsAttribute]
	public enum FlagMask
	{
		///<summary>
		///E
		/// </summary>
		E = 1<<0,
		
		///<summary>
		///I
		/// </summary>
		I = 1<<1,
		
		///<summary>
		///S
		/// </summary>
		S = 1<<2,
		
		///<summary>
		///N
		/// </summary>
		N = 1<<3,
		
		///<summary>
		///F
		/// </summary>
		F = 1<<4,
		
		///<summary>
		///T
		/// </summary>
		T = 1<<5,
		
		///<summary>
		///P
		/// </summary>
		P = 1<<6,
		
		///<summary>
		///J
		/// </summary>
		J = 1<<7,
		
	}

	///<summary>
	///	ReActionId
	///</summary>
	public int ReActionId;
	///<summary>
	///	ReAction Name
	///</summary>
	public string Name;
	///<summary>
	///	MBTI性格种类1
	///</summary>
	public int MBTI1;
	///<summary>
	///	娱乐值1
	///</summary>
	public float Amusement1;
	///<summary>
	///	精神值1
	///</summary>
	public float Feeling1;
	///<summary>
	///	人物回答1
	///</summary>
	public string PlayerText1;
	///<summary>
	///	MBTI性格种类2
	///</summary>
	public int MBTI2;
	///<summary>
	///	娱乐值2
	///</summary>
	public float Amusement2;
	///<summary>
	///	精神值2
	///</summary>
	public float Feeling2;
	///<summary>
	///	人物回答2
	///</summary>
	public string PlayerText2;
	///<summary>
	///	MBTI性格种类3
	///</summary>
	public int MBTI3;
	///<summary>
	///	娱乐值3
	///</summary>
	public float Amusement3;
	///<summary>
	///	精神值3
	///</summary>
	public float Feeling3;
	///<summary>
	///	人物回答3
	///</summary>
	public string PlayerText3;
	///<summary>
	///	MBTI性格种类4
	///</summary>
	public int MBTI4;
	///<summary>
	///	娱乐值4
	///</summary>
	public float Amusement4;
	///<summary>
	///	精神值4
	///</summary>
	public float Feeling4;
	///<summary>
	///	人物回答4
	///</summary>
	public string PlayerText4;
}

public struct TBL_Skill
{
	///<summary>
	///	Id
	///</summary>
	public int Id;
	///<summary>
	///	技能Id
	///</summary>
	public int SkillId;
	///<summary>
	///	SkillName
	///</summary>
	public string Name;
	///<summary>
	///	技能等级
	///</summary>
	public int Level;
	///<summary>
	///	经验
	///</summary>
	public int Exp;
	///<summary>
	///	维持经验
	///</summary>
	public int KeepExp;
	///<summary>
	///	衰退经验
	///</summary>
	public int DecayExp;
	///<summary>
	///	修正类型1(人物状态ID)
	///</summary>
	public int ReviseType1;
	///<summary>
	///	修正方式1 1：百分比  2：具体值
	///</summary>
	public int ReviseMode1;
	///<summary>
	///	修正描述1
	///</summary>
	public string ReviseDesc1;
	///<summary>
	///	修正类型2(人物状态ID)
	///</summary>
	public int ReviseType2;
	///<summary>
	///	修正方式2 1：百分比  2：具体值
	///</summary>
	public int ReviseMode2;
	///<summary>
	///	修正描述2
	///</summary>
	public string ReviseDesc2;
	///<summary>
	///	修正类型3(人物状态ID)
	///</summary>
	public int ReviseType3;
	///<summary>
	///	修正方式3 1：百分比  2：具体值
	///</summary>
	public int ReviseMode3;
	///<summary>
	///	修正描述3
	///</summary>
	public string ReviseDesc3;
	///<summary>
	///	技能描述
	///</summary>
	public string Desc;
	///<summary>
	///	技能的图标
	///</summary>
	public string Icon;
}

public struct TBL_ZealReaction
{
	///<summary>
	///	ID
	///</summary>
	public int Id;
	///<summary>
	///	执行时条件判定1
	///</summary>
	public string DoingKeyWord1;
	///<summary>
	///	执行时条件判定1时调用反馈
	///</summary>
	public string DoingReAction1;
	///<summary>
	///	执行时条件判定2
	///</summary>
	public string DoingKeyWord2;
	///<summary>
	///	执行时条件判定2时调用反馈
	///</summary>
	public string DoingReAction2;
	///<summary>
	///	执行时条件判定3
	///</summary>
	public string DoingKeyWord3;
	///<summary>
	///	执行时条件判定3时调用反馈
	///</summary>
	public string DoingReAction3;
	///<summary>
	///	执行时条件判定4
	///</summary>
	public string DoingKeyWord4;
	///<summary>
	///	执行时条件判定4时调用反馈
	///</summary>
	public string DoingReAction4;
	///<summary>
	///	执行时条件判定5
	///</summary>
	public string DoingKeyWord5;
	///<summary>
	///	执行时条件判定5时调用反馈
	///</summary>
	public string DoingReAction5;
	///<summary>
	///	执行时条件判定6
	///</summary>
	public string DoingKeyWord6;
	///<summary>
	///	执行时条件判定6时调用反馈
	///</summary>
	public string DoingReAction6;
	///<summary>
	///	结束时条件判定1
	///</summary>
	public string EndKeyWord1;
	///<summary>
	///	结束时条件判定1时调用反馈
	///</summary>
	public string EndReAction1;
	///<summary>
	///	结束时条件判定2
	///</summary>
	public string EndKeyWord2;
	///<summary>
	///	结束时条件判定2时调用反馈
	///</summary>
	public string EndReAction2;
}

public struct TBL_ZealRevise
{
	///<summary>
	///	ID
	///</summary>
	public int Id;
	///<summary>
	///	状态名称
	///</summary>
	public string Name;
	///<summary>
	///	要求情绪值等级1最小值
	///</summary>
	public float Feeling1;
	///<summary>
	///	效果修正娱乐值等级1数值
	///</summary>
	public float Amusement1;
	///<summary>
	///	要求情绪值等级2最小值
	///</summary>
	public float Feeling2;
	///<summary>
	///	效果修正娱乐值等级2数值
	///</summary>
	public float Amusement2;
	///<summary>
	///	要求情绪值等级3最小值
	///</summary>
	public float Feeling3;
	///<summary>
	///	效果修正娱乐值等级3数值
	///</summary>
	public float Amusement3;
	///<summary>
	///	要求情绪值等级4最小值
	///</summary>
	public float Feeling4;
	///<summary>
	///	效果修正娱乐值等级4数值
	///</summary>
	public float Amusement4;
	///<summary>
	///	要求情绪值等级5最小值
	///</summary>
	public float Feeling5;
	///<summary>
	///	效果修正娱乐值等级5数值
	///</summary>
	public float Amusement5;
	///<summary>
	///	要求情绪值等级6最小值
	///</summary>
	public float Feeling6;
	///<summary>
	///	效果修正娱乐值等级6数值
	///</summary>
	public float Amusement6;
	///<summary>
	///	要求情绪值等级7最小值
	///</summary>
	public float Feeling7;
	///<summary>
	///	效果修正娱乐值等级7数值
	///</summary>
	public float Amusement7;
	///<summary>
	///	要求情绪值等级8最小值
	///</summary>
	public float Feeling8;
	///<summary>
	///	效果修正娱乐值等级8数值
	///</summary>
	public float Amusement8;
	///<summary>
	///	要求情绪值等级9最小值
	///</summary>
	public float Feeling9;
	///<summary>
	///	效果修正娱乐值等级9数值
	///</summary>
	public float Amusement9;
	///<summary>
	///	要求情绪值等级10最小值
	///</summary>
	public float Feeling10;
	///<summary>
	///	效果修正娱乐值等级10数值
	///</summary>
	public float Amusement10;
}
