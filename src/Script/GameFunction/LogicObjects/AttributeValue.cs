/*
 * A bounded numeric attribute whose current value is derived from three stored parts: a base
 * value, a temporary buffer value and a multiplier. Every change goes through _revise, which
 * applies the edit and recomputes through _updateValue. It then fires onValueChangedEvent with the
 * difference when the value really moved. A static constructor registers shared comparison
 * conditions and modifying functions under fixed names for the logic system. Max, Min and Dot come
 * from config lines, and only the three stored parts are written to XML, the current value being
 * rebuilt on load.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GameLogic;

public class AttributeValue : AttributeObject
{
	/// <summary>
	/// Edit applied by _revise to one of the stored parts before the value is recomputed.
	/// </summary>
	protected delegate void MethodDel(AttributeValue av, double args);


	protected VariateObject	_cur = new VariateObject();
	/// <summary>
	/// With no Max or Min in the config the range is 0 to double.MaxValue.
	/// </summary>
	protected VariateObject	_max = new VariateObject("Max", double.MaxValue);
	protected VariateObject	_min = new VariateObject("Min", 0);

	/// <summary>
	/// _staticVal is the base part, _dynamicVal the temporary part and _ratio the multiplier; _cur
	/// holds only the derived result.
	/// </summary>
	protected double	_staticVal;
	protected double	_dynamicVal;
	protected double	_ratio = 1;

	protected int _dot = DEFAULT_DOT;

	/// <summary>
	/// One generator shared by all instances for setRandomValue.
	/// </summary>
	protected static Random _rand = new Random();

	public override double value
	{
		get { return _cur.value; }
		set
		{
			// Setting value replaces the base part, so the stored value can still differ after
			// clamping and the multiplier.
			_revise(value, (AttributeValue a, double b) => { _staticVal = b; });
		}
	}

	public double max
	{
		get { return _max.value; }
	}

	public double min
	{
		get { return _min.value; }
	}

	/// <summary>
	/// Position of the current value within the range, e.g. min 0, max 200, current 50 gives 0.25;
	/// unrelated to the _ratio multiplier.
	/// </summary>
	public double ratio
	{
		get
		{
			return (_cur.value - _min.value) / (_max.value - _min.value);
		}
	}

	// 显示值
	public override string valueString
	{
		get { return _cur.value.ToString(); }
	}

	// 不同值
	public double baseValue
	{
		get { return _staticVal; }
	}
	public double bufferValue
	{
		get { return _dynamicVal; }
	}

	// 事件
	public delegate void onValueChanged(double addValue);
	/// <summary>
	/// Receives the change in the current value, not the new value.
	/// </summary>
	public event onValueChanged onValueChangedEvent;

	// 注册数据
	public static Dictionary<string, ConditionData> _condDict;
	/// <summary>
	/// Tables are static, so all instances share one set of conditions and functions.
	/// </summary>
	public static Dictionary<string, FunctionData> _funcDict;
	public override Dictionary<string, FunctionData> functionDict
	{
		get { return _funcDict; }
	}
	public override Dictionary<string, ConditionData> conditionDict
	{
		get { return _condDict; }
	}

	#region 条件名称
	public const string NAME_COND_Equal = "等于";
	public const string NAME_COND_Unequal = "不等于";
	public const string NAME_COND_Greater = "大于";
	public const string NAME_COND_Less = "小于";
	public const string NAME_COND_GreaterEqual = "大于等于";
	public const string NAME_COND_LessEqual = "小于等于";
	public const string NAME_COND_InRange = "范围内";
	public const string NAME_COND_OutRange = "范围外";
	#endregion
	#region 方法名称
	public const string NAME_FUNC_AddValue = "增加";
	public const string NAME_FUNC_AddValueBuf = "临时增加";
	public const string NAME_FUNC_SetValue = "置为";
	public const string NAME_FUNC_AddValueRatio = "按比增加";
	public const string NAME_FUNC_RandomSetValue = "随机置为";
	#endregion

	/// <summary>
	/// Every condition compares the derived current value; the in-range test includes both ends,
	/// while the out-of-range test uses strict comparisons.
	/// </summary>
	static AttributeValue()
	{
		// CondDict
		Dictionary<string, ConditionData> tCondDict = new Dictionary<string, ConditionData>();

		// 等于
		tCondDict.Add(NAME_COND_Equal, new ConditionData(NAME_COND_Equal,
			ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Double },
			(ILogicObject target, ValueArgs args) => { return ((AttributeValue)target)._cur.value == args.value; }));
		// 不等于
		tCondDict.Add(NAME_COND_Unequal, new ConditionData(NAME_COND_Unequal,
			ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Double },
			(ILogicObject target, ValueArgs args) => { return !(((AttributeValue)target)._cur.value == args.value); }));
		// 大于
		tCondDict.Add(NAME_COND_Greater, new ConditionData(NAME_COND_Greater,
			ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Double },
			(ILogicObject target, ValueArgs args) => { return ((AttributeValue)target)._cur.value > args.value; }));
		// 小于
		tCondDict.Add(NAME_COND_Less, new ConditionData(NAME_COND_Less,
			ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Double },
			(ILogicObject target, ValueArgs args) => { return ((AttributeValue)target)._cur.value < args.value; }));
		// 大于等于
		tCondDict.Add(NAME_COND_GreaterEqual, new ConditionData(NAME_COND_GreaterEqual,
			ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Double },
			(ILogicObject target, ValueArgs args) => { return ((AttributeValue)target)._cur.value >= args.value; }));
		// 小于等于
		tCondDict.Add(NAME_COND_LessEqual, new ConditionData(NAME_COND_LessEqual,
			ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Double },
			(ILogicObject target, ValueArgs args) => { return ((AttributeValue)target)._cur.value <= args.value; }));
		// 范围内
		tCondDict.Add(NAME_COND_InRange, new ConditionData(NAME_COND_InRange,
			ValueArgs.Type.ValueArray, new List<ArgsInputType>() { ArgsInputType.DoubleRange },
			(ILogicObject target, ValueArgs args) => { return ((AttributeValue)target)._cur.value >= args.valueList[0] && ((AttributeValue)target)._cur.value <= args.valueList[1]; }));
		// 范围外
		tCondDict.Add(NAME_COND_OutRange, new ConditionData(NAME_COND_OutRange,
			ValueArgs.Type.ValueArray, new List<ArgsInputType>() { ArgsInputType.DoubleRange },
			(ILogicObject target, ValueArgs args) => { return ((AttributeValue)target)._cur.value < args.valueList[0] || ((AttributeValue)target)._cur.value > args.valueList[1]; }));

		_condDict = tCondDict;

		// FuncDict
		Dictionary<string, FunctionData> tFuncDict = new Dictionary<string, FunctionData>();

		// 增加
		tFuncDict.Add(NAME_FUNC_AddValue, new FunctionData(NAME_FUNC_AddValue,
			ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Double },
			// 方法体
			(ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
			{
				// The amount is multiplied by count, so count 3 with value 5 adds 15 to the base.
				return ((AttributeValue)target).addValue(args.value * count);
			}));
		// 临时增加
		tFuncDict.Add(NAME_FUNC_AddValueBuf, new FunctionData(NAME_FUNC_AddValueBuf,
			ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Double },
			// 方法体
			(ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
			{
				return ((AttributeValue)target).addDynamicValue(args.value * count, buf);
			}));
		// 置为
		tFuncDict.Add(NAME_FUNC_SetValue, new FunctionData(NAME_FUNC_SetValue,
			ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Double },
			// 方法体
			(ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
			{
				// Setting ignores count.
				return ((AttributeValue)target).setValue(args.value);
			}));
		// 随机置为
		tFuncDict.Add(NAME_FUNC_RandomSetValue, new FunctionData(NAME_FUNC_RandomSetValue,
			ValueArgs.Type.ValueArray, new List<ArgsInputType>() { ArgsInputType.DoubleRange },
			// 方法体
			(ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
			{
				// Range ends are truncated to integers, and both ends can be drawn.
				return ((AttributeValue)target).setRandomValue((int)args.valueList[0], (int)args.valueList[1]);
			}));
		// 按比增加
		tFuncDict.Add(NAME_FUNC_AddValueRatio, new FunctionData(NAME_FUNC_AddValueRatio,
			ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Ratio },
			// 方法体
			(ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
			{
				// The amount is a percentage, scaled by count.
				return ((AttributeValue)target).addRatio(args.value * count, buf);
			}));

		_funcDict = tFuncDict;
	}

	public AttributeValue()
	{
	}

	// 加载时调用
	protected override bool _onLoadConfigData(string str)
	{
		// Max is tested before Min, and Dot last; a number that fails to parse throws and stops
		// the config load.
		if (str.Contains(_max.name) && str.Contains("="))
		{
			string[] @params = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
			if (@params.Length >= 2)
			{
				_max.value = double.Parse(@params[1]);
			}
		}
		else if (str.Contains(_min.name) && str.Contains("="))
		{
			string[] @params = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
			if (@params.Length >= 2)
			{
				_min.value = double.Parse(@params[1]);
			}
		}
		else if (str.Contains("Dot") && str.Contains("="))
		{
			string[] @params = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
			if (@params.Length >= 2)
			{
				_dot = Int32.Parse(@params[1]);
			}
		}

		return true;
	}

	protected override bool _onInit(LogicManager lm)
	{
		// Registers the current value, Max and Min with the logic manager; && stops at the first
		// failed registration, so later ones are skipped.
		return lm.registerLogicVariate(this, _cur) && lm.registerLogicVariate(this, _max) && lm.registerLogicVariate(this, _min);
	}

	public override void reset()
	{
		_ratio = 1;
		_staticVal = 0;
		_dynamicVal = 0;
		// The current value is set to 0 directly without clamping or firing the change event.
		_cur.value = 0;

		_onReset();
	}

	protected override void xml_onSave(XmlTextWriter xWriter)
	{
		// Writes one element named after the attribute with the three stored parts as attributes;
		// subclass data goes inside it before it is closed.
		xWriter.WriteStartElement(_name);
		xWriter.WriteAttributeString("static", _staticVal.ToString());
		xWriter.WriteAttributeString("dynamic", _dynamicVal.ToString());
		xWriter.WriteAttributeString("ratio", _ratio.ToString());
		{
			_onXmlSave(xWriter);
		}
		xWriter.WriteEndElement();
	}

	protected override bool xml_onLoad(XmlReader xReader)
	{
		// 属性节点
		do
		{
			// Moves past non-element nodes such as whitespace to the attribute's element; a
			// missing attribute makes Double.Parse throw, which xml_load rewraps.
			if (!xReader.Read())
				break;
		} while(xReader.NodeType != XmlNodeType.Element);

		_staticVal = Double.Parse(xReader.GetAttribute("static"));
		_dynamicVal = Double.Parse(xReader.GetAttribute("dynamic"));
		_ratio = Double.Parse(xReader.GetAttribute("ratio"));

		_onXmlLoad(xReader);

		// The current value is not saved, so it is rebuilt from the loaded parts.
		_updateValue();
		return true;
	}

	protected virtual void _onXmlSave(XmlTextWriter xWriter)
	{
	}

	protected virtual void _onXmlLoad(XmlReader xReader)
	{
	}

	protected virtual void _onReset()
	{
	}

	protected virtual void _onValueUpdated()
	{
	}

	// 真正的数值修正函数
	protected virtual bool _revise(double args, MethodDel del, bool notify = true)
	{
		// Returns true and notifies only when the current value moved by more than ERROR_VALUE;
		// e.g. base already at max 100 plus 10 clamps back to 100, so it returns false and no
		// event fires.
		double oldVal = _cur.value;

		del(this, args);
		_updateValue();

		double offVal = _cur.value - oldVal;
		if (Math.Abs(offVal) > ERROR_VALUE)
		{
			if (notify && onValueChangedEvent != null)
				onValueChangedEvent(offVal);
			return true;
		}

		return false;
	}

	// 基础值方法
	public bool addValue(double add, bool notify = true)
	{
		return _revise(add, (AttributeValue a, double b) => { a._staticVal += b; }, notify);
	}

	public bool setValue(double val)
	{
		return _revise(val, (AttributeValue a, double b) => { a._staticVal = b; });
	}

	public bool setRandomValue(int from, int to)
	{
		// Random.Next excludes its upper bound, hence to + 1 so that to itself can be chosen.
		return setValue(_rand.Next(from, to + 1));
	}

	// 比例
	public bool addRatio(double add, FunctionEntry buf = null)
	{
		// The multiplier grows by the percentage: add 20 turns 1.0 into 1.2. It skips _revise, so
		// no change event fires and the result is always true.
		_ratio += add / 100.0;
		_updateValue();

		if (buf != null)
		{
			ValueArgs vaProAdd = new ValueArgs();
			vaProAdd.value = -add;
			// Records in buf the same ratio function with the amount negated; running that entry
			// with count 1 subtracts the same percentage.
			buf.set(createIndexNode(), _funcDict[NAME_FUNC_AddValueRatio], vaProAdd , string.Empty, false);
		}
		return true;
	}

	// 临时增加
	public bool addDynamicValue(double add, FunctionEntry buf = null)
	{
		// The change event is suppressed and the result is always true, whether or not the value
		// moved.
		_revise(add, (AttributeValue a, double b) => { _dynamicVal += b; }, false);

		if (buf != null)
		{
			ValueArgs vaBufAdd = new ValueArgs();
			vaBufAdd.value = -add;
			buf.set(createIndexNode(), _funcDict[NAME_FUNC_AddValueBuf], vaBufAdd , string.Empty, false);
		}
		return true;
	}
	public void resetDynamicValue(double set = 0)
	{
		_revise(set, (AttributeValue a, double b) => { _dynamicVal = b; });
	}

	// 核心：数值更新
	protected void _updateValue()
	{
		// The base part is itself clamped first, so base 150 with max 100 is stored as 100.
		if (_staticVal > _max.value)
		{
			_staticVal = _max.value;
		}
		else if (_staticVal < _min.value)
		{
			_staticVal = _min.value;
		}

		// E.g. base 50, buffer 10, multiplier 1.2 gives 72; base 100 and buffer 10 give 132, which
		// clamps to max 100.
		_cur.value = (_staticVal + _dynamicVal) * _ratio;
		if (_cur.value > _max.value)
		{
			_cur.value = _max.value;
		}
		else if (_cur.value < _min.value)
		{
			_cur.value = _min.value;
		}
		// Rounding comes after clamping, to _dot decimal places.
		_cur.value = Math.Round(_cur.value, _dot);

		_onValueUpdated();
	}
}
