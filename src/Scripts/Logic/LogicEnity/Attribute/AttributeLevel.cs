/*
 * Tracks a level that rises and falls with experience against a per-level threshold list, plus a
 * temporary offset, and exposes it to the logic system's condition and function tables. Thresholds
 * come from a config string or addLvConfig into an initial list, which reset copies into the
 * working list. Each change then runs _updateValues: it first moves the earned level up or down by
 * spending or refunding experience, then recomputes the shown level as earned plus temporary,
 * capped at the maximum. Level, max level, exp and max exp are registered with the logic manager,
 * and the state saves to and loads from XML.
 */
using UnityEngine;
using System.Collections.Generic;
using GameLogic;
using System;

public class AttributeLevel : AttributeObject
{
    public const string NAME_COND_Equal = "等于";
    public const string NAME_COND_Unequal = "不等于";
    public const string NAME_COND_Greater = "大于";
    public const string NAME_COND_Less = "小于";
    public const string NAME_COND_GreaterEqual = "大于等于";
    public const string NAME_COND_LessEqual = "小于等于";
    public const string NAME_COND_InRange = "范围内";
    public const string NAME_COND_OutRange = "范围外";
    public const string NAME_FUNC_AddExp = "经验值增加";
    public const string NAME_FUNC_AddLevel = "等级增加";
    public const string NAME_FUNC_AddLevelBuf = "等级临时增加";
    public const string NAME_FUNC_SetLevel = "等级置为";
    public const string NAME_FUNC_AddLevelExpRange = "经验范围增加";

    /// <summary>
    /// onLevelChanged passes earned levels, not the shown level that includes the temporary offset.
    /// onExpChanged receives the delta requested in addExp, not the amount actually applied after
    /// clamping.
    /// </summary>
    public delegate void onLevelChanged(int oldLv, int newLv);
    public delegate void onExpChanged(int addTotalExp);
    public delegate void onExpAdded(int addExp);

    public event onLevelChanged onLevelChangedEvent;
    public event onExpChanged onExpChangedEvent;
    public event onExpAdded onExpAddedEvent;

    /// <summary>
    /// _level holds the shown level, _staticLv + _dynamicLv clamped to [0, maxLevel]; every
    /// condition below compares against it.
    /// </summary>
    private VariateObject _level = new VariateObject();
    private VariateObject _maxLevel = new VariateObject("MaxLv", 0);
    private VariateObject _exp = new VariateObject("Exp", 0);
    private VariateObject _maxExp = new VariateObject("MaxExp", 0);
    /// <summary>
    /// _expRangeList[i] is the experience needed to leave level i, so its count fixes the number of
    /// levels. _initExpRangeList is the configured copy that reset restores from.
    /// </summary>
    private List<int> _expRangeList = new List<int>();
    private List<int> _initExpRangeList = new List<int>();

    /// <summary>
    /// _staticLv is the level earned from experience and indexes _expRangeList; _dynamicLv is an
    /// offset added on top only when computing _level.
    /// </summary>
    int _staticLv = 0;
    int _dynamicLv = 0;

    /// <summary>
    /// Writing goes through setLevel, so it truncates the double to int, sets the earned level and
    /// zeroes experience.
    /// </summary>
    public override double value
    {
        get { return _level.value; }
        set { setLevel((int)value); }
    }
    public static Dictionary<string, ConditionData> _condDict = new Dictionary<string, ConditionData>()
    {
        {
        NAME_COND_Equal, 
        new ConditionData(NAME_COND_Equal, ValueArgs.Type.Value, new List<ArgsInputType>() {ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args)
            {
                return (target as AttributeLevel)._level.value == args.value;
            })
        },
        {
        NAME_COND_Unequal, 
        new ConditionData(NAME_COND_Unequal, ValueArgs.Type.Value, new List<ArgsInputType>() {ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args)
            {
                return (target as AttributeLevel)._level.value != args.value;
            })
        },
        {
        NAME_COND_Greater, 
        new ConditionData(NAME_COND_Greater, ValueArgs.Type.Value, new List<ArgsInputType>() {ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args)
            {
                return (target as AttributeLevel)._level.value > args.value;
            })
        },
        {
        NAME_COND_Less, 
        new ConditionData(NAME_COND_Less, ValueArgs.Type.Value, new List<ArgsInputType>() {ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args)
            {
                return (target as AttributeLevel)._level.value < args.value;
            })
        },
        {
        NAME_COND_GreaterEqual, 
        new ConditionData(NAME_COND_GreaterEqual, ValueArgs.Type.Value, new List<ArgsInputType>() {ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args)
            {
                return (target as AttributeLevel)._level.value >= args.value;
            })
        },
        {
        NAME_COND_LessEqual, 
        new ConditionData(NAME_COND_LessEqual, ValueArgs.Type.Value, new List<ArgsInputType>() {ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args)
            {
                return (target as AttributeLevel)._level.value <= args.value;
            })
        },

        {
        NAME_COND_InRange, 
        new ConditionData(NAME_COND_InRange, ValueArgs.Type.ValueArray, new List<ArgsInputType>() {ArgsInputType.UIntRange},
            delegate(ILogicObject target, ValueArgs args)
            {
                // Both ends are inclusive: with [3,5], levels 3, 4 and 5 pass. The out-of-range
                // case below is its exact complement.
                return (target as AttributeLevel)._level.value >= args.valueList[0]
                && (target as AttributeLevel)._level.value <= args.valueList[1];
            })
        },
        {
        NAME_COND_OutRange, 
        new ConditionData(NAME_COND_OutRange, ValueArgs.Type.ValueArray, new List<ArgsInputType>() {ArgsInputType.UIntRange},
            delegate(ILogicObject target, ValueArgs args)
            {
                return (target as AttributeLevel)._level.value < args.valueList[0]
                || (target as AttributeLevel)._level.value > args.valueList[1];
            })
        }
    };
    /// <summary>
    /// count multiplies the amount for the additive functions; the set-level entry ignores it.
    /// </summary>
    public static Dictionary<string, FunctionData> _funcDict = new Dictionary<string, FunctionData>()
    {
        {
        NAME_FUNC_AddExp, 
        new FunctionData(NAME_FUNC_AddExp, ValueArgs.Type.Value, new List<ArgsInputType>() {ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args, int count, FunctionEntry buf)
            {
                return (target as AttributeLevel).addExp((int)args.value * count);
            })
        },
        {
        NAME_FUNC_AddLevel, 
        new FunctionData(NAME_FUNC_AddLevel, ValueArgs.Type.Value, new List<ArgsInputType>() {ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args, int count, FunctionEntry buf)
            {
                // This goes through setLevel, so raising the level this way also zeroes current
                // experience.
                return (target as AttributeLevel)._addLevel((int)args.value * count);
            })
        },
        {
        NAME_FUNC_AddLevelBuf, 
        new FunctionData(NAME_FUNC_AddLevelBuf, ValueArgs.Type.Value, new List<ArgsInputType>() {ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args, int count, FunctionEntry buf)
            {
                // buf is passed on so the reverse of this boost can be recorded there.
                return (target as AttributeLevel).addDynamicLevel((int)args.value * count, buf);
            })
        },
        {
        NAME_FUNC_SetLevel, 
        new FunctionData(NAME_FUNC_SetLevel, ValueArgs.Type.Value, new List<ArgsInputType>() {ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args, int count, FunctionEntry buf)
            {
                return (target as AttributeLevel)._setLevel((int)args.value);
            })
        },
        {
        NAME_FUNC_AddLevelExpRange, 
        new FunctionData(NAME_FUNC_AddLevelExpRange, ValueArgs.Type.IndexValue, new List<ArgsInputType>() {ArgsInputType.UInt, ArgsInputType.Int},
            delegate(ILogicObject target, ValueArgs args, int count, FunctionEntry buf)
            {
                // args.index picks which level's threshold changes; index 2, value 5 and count 3
                // add 15 to _expRangeList[2].
                return (target as AttributeLevel).addExpRange(args.index, (int)args.value*count);
            })
        }
    };
    public override Dictionary<string, FunctionData> functionDict
    {
        get { return _funcDict; }
    }
    public override Dictionary<string, ConditionData> conditionDict
    {
        get { return _condDict; }
    }
    public override string valueString
    {
        get
        {
            // Formats as "level:exp", for example "3:15", from the shown level and the experience
            // within the current earned level.
            return ((int)_level.value).ToString() + ":" + _exp.value.ToString();
        }
    }
    public int level
    {
        get { return (int)_level.value; }
    }
    public int maxLevel
    {
        get { return (int)_maxLevel.value; }
    }
    public int exp
    {
        get { return (int)_exp.value; }
    }
    public int maxExp
    {
        // Reads the threshold from the list at the earned level rather than from the _maxExp
        // variate; both agree after any update.
        get { return _expRangeList[_staticLv]; }
    }
    public override void reset()
    {
        // Copies element by element so that edits to the working list leave the configured values
        // intact.
        _expRangeList.Clear();
        foreach (int val in _initExpRangeList)
        {
            _expRangeList.Add(val);
        }
        _exp.value = 0; _level.value = 0; _staticLv = 0; _dynamicLv = 0;
        // The top level index is count - 1. The next line indexes entry 0, so at least one
        // threshold must be configured before reset.
        _maxLevel.value = _expRangeList.Count - 1;
        _maxExp.value = _expRangeList[_staticLv];
    }

    protected override bool _onLoadConfigData(string str)
    {
        bool bInit = false;
        // Expects text like "LevelList=10,20,30": the part after '=' is split on commas and
        // parsed, giving thresholds [10,20,30] and max level 2. Non-numeric pieces make
        // Convert.ToInt32 throw, and repeated loads append rather than replace.
        if (str.Contains("LevelList") && str.Contains("="))
        {
            string[] multilvStr = str.Split(new char[] { '=' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (multilvStr.Length >= 2)
            {
                bInit = true;
                string[] lvList = multilvStr[1].Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string lv in lvList)
                {
                    _initExpRangeList.Add(Convert.ToInt32(lv));
                }
            }
        }
        // reset runs even when nothing was parsed, relying on thresholds already added through
        // addLvConfig.
        reset();
        _updateValues();
        return bInit;
    }
    public void setName(string name)
    {
        _name = name;
    }
    /// <summary>
    /// The added threshold only takes effect at the next reset.
    /// </summary>
    public void addLvConfig(int expRange)
    {
        _initExpRangeList.Add(expRange);
    }
    protected override bool _onInit(LogicManager lm)
    {
        // && short-circuits, so once one registration fails the later variates are not registered.
        return lm.registerLogicVariate(this, _level) &&
            lm.registerLogicVariate(this, _maxLevel) &&
            lm.registerLogicVariate(this, _exp) &&
            lm.registerLogicVariate(this, _maxExp);
    }
    protected override void xml_onSave(System.Xml.XmlTextWriter xWriter)
    {
        xWriter.WriteStartElement(_name);
        // xml_onLoad reads back maxLv + 1 range children, so maxLv must equal the list count minus
        // one at save time.
        xWriter.WriteAttributeString("static", _staticLv.ToString());
        xWriter.WriteAttributeString("dynamic", _dynamicLv.ToString());
        xWriter.WriteAttributeString("exp", _exp.value.ToString());
        xWriter.WriteAttributeString("maxLv", _maxLevel.value.ToString());
        foreach (int val in _expRangeList)
        {
            xWriter.WriteElementString("range", val.ToString());
        }
        xWriter.WriteEndElement();
    }
    protected override bool xml_onLoad(System.Xml.XmlReader xReader)
    {
        do
        {
            if (!xReader.Read())
                break;
        }
        while (xReader.NodeType != System.Xml.XmlNodeType.Element);
        _staticLv = int.Parse(xReader.GetAttribute("static"));
        _dynamicLv = int.Parse(xReader.GetAttribute("dynamic"));
        _exp.value = double.Parse(xReader.GetAttribute("exp"));
        _maxLevel.value = double.Parse(xReader.GetAttribute("maxLv"));
        _expRangeList.Clear();
        for (int i = 0; i <= (int)_maxLevel.value; ++i)
        {
            do
            {
                if (!xReader.Read())
                    break;
            }
            while (xReader.NodeType != System.Xml.XmlNodeType.Element);
            _expRangeList.Add(int.Parse(xReader.ReadString()));
        }
        _maxExp.value = _expRangeList[_staticLv];
        // _level is not stored in the XML; _updateValues rebuilds it from the loaded earned level
        // and offset.
        _updateValues();
        return true;
    }
    public bool setLevel(int intVal)
    {
        // Experience restarts at 0 on every call, even when the level does not change.
        _exp.value = 0;
        int oldLv = _staticLv;
        _staticLv = intVal;
        // Clamps the requested level into [0, count - 1] before it is used as an index; with 3
        // thresholds, setLevel(7) lands on 2.
        _reviseLv();
        _maxExp.value = _expRangeList[_staticLv];
        if (_staticLv != oldLv)
        {
            if (onLevelChangedEvent != null)
                onLevelChangedEvent(oldLv, _staticLv);
            return true;
        }
        return false;
    }
    public bool addExp(int value)
    {
        if (value == 0) 
            return false;
        int oldLv = _staticLv;
        double val = _exp.value;
        _exp.value += value;
        _updateValues();
        // Only gains fire onExpAddedEvent; losses fire just the changed events.
        if (value > 0 && onExpAddedEvent != null)
            onExpAddedEvent(value);
        bool bLv = oldLv != _staticLv;
        // At the top level with experience already capped, a gain changes neither value and the
        // call returns false. For example, thresholds [10,20,30], level 2, exp 29, add 5: the
        // clamp restores 29.
        bool bChange = (val != _exp.value) || bLv;
        if (bChange && onExpChangedEvent != null)
            onExpChangedEvent(value);
        if (bLv && onLevelChangedEvent != null)
            onLevelChangedEvent(oldLv, _staticLv);
        return bChange;
    }
    public void setExpRange(int idx, int range)
    {
        // Lowering the current level's threshold below the current experience levels up at once;
        // raising it moves nothing.
        _expRangeList[idx] = range;
        _updateValues();
    }
    public void setExpRange(List<int> list)
    {
        // The given list object is kept, not copied, so a later reset clears and refills that same
        // object.
        _expRangeList = list;
        _maxLevel.value = _expRangeList.Count - 1;
        _reviseLv();
        _updateValues();
    }
    public bool addExpRange(int idx, int add)
    {
        _expRangeList[idx] += add;
        _updateValues();
        return true;
    }
    public bool addDynamicLevel(int add, FunctionEntry buf)
    {
        // Only the offset changes: earned level and experience stay, and no level-changed event
        // fires.
        _dynamicLv += add;
        _reviseLv();
        if (buf != null)
        {
            // Records in buf the same function with the negated amount, the reverse of this boost;
            // adding 2 stores -2.
            ValueArgs args = new ValueArgs();
            args.value = -add;
            buf.set(createIndexNode(), _funcDict[NAME_FUNC_AddLevelBuf], args, string.Empty);
        }
        return true;
    }
    void _updateValues()
    {
        // Experience goes first because it can move _staticLv, which _reviseLv then clamps and
        // combines with the offset.
        _reviseExp();
        _reviseLv();
    }
    void _reviseExp()
    {
        _maxExp.value = _expRangeList[_staticLv];
        // Level up: while experience covers the current threshold, subtract it and step up. With
        // thresholds [10,20,30], level 0 and exp 25, you get level 1 with exp 15, then 15 < 20
        // stops.
        if (_exp.value >= _maxExp.value && _staticLv < _expRangeList.Count - 1)
        {
            for (int i = _staticLv + 1; i < _expRangeList.Count; ++i)
            {
                if (_exp.value >= _maxExp.value)
                {
                    _exp.value -= _maxExp.value;
                    _maxExp.value = _expRangeList[i];
                    _staticLv = i;
                }
                else
                    break;
            }
        }
        else if (_exp.value < 0 && _staticLv > 0)
        {
            // Level down: while experience is negative, step down and add that level's threshold.
            // With thresholds [10,20,30], level 1 and exp -5, you get level 0 with exp 5.
            for (int i = _staticLv - 1; i >= 0; --i)
            {
                if (_exp.value < 0)
                {
                    _maxExp.value = _expRangeList[i];
                    _exp.value += _maxExp.value;
                    _staticLv = i;
                }
                else
                    break;
            }
        }
        // Experience ends in [0, threshold - 1]: at the top level it stops one short, for example
        // 29 of 30.
        if (_exp.value >= _maxExp.value)
            _exp.value = _maxExp.value - 1;
        else if (_exp.value < 0)
            _exp.value = 0;
    }
    void _reviseLv()
    {
        if (_staticLv >= _expRangeList.Count)
            _staticLv = _expRangeList.Count - 1;
        else if (_staticLv < 0)
            _staticLv = 0;
        _level.value = _staticLv + _dynamicLv;
        // maxLevel caps the shown level; earned 2 plus offset 3 shows 2 when maxLevel is 2.
        if (_level.value >= _maxLevel.value)
            _level.value = _maxLevel.value;
        else if (_level.value < 0)
            _level.value = 0;
    }
    bool _setLevel(int lv)
    {
        return setLevel(lv);
    }
    bool _addLevel(int add)
    {
        return setLevel(_staticLv + add);
    }
    bool _minusLevel(int val)
    {
        // Lowering the level goes through setLevel, so experience is zeroed as well.
        return setLevel(_staticLv - val);
    }
    bool _minusExp(int val)
    {
        return addExp(-val);
    }
}
