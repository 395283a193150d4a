/*
 * Holds an ordered list of numeric slots, each a named logic variate, whose value is a static part
 * plus a dynamic part. Config lines supply the initial values and names. `reset` rebuilds the
 * slots from those lines, with statics equal to the initial values and dynamics at zero. `_onInit`
 * registers each slot with the LogicManager. Rule code finds slots by value through the conditions
 * and writes to them through the functions, which take 1-based indices. The buffered add also
 * writes an opposite entry into a FunctionEntry, so that running that entry later removes the
 * temporary amount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;

using GameLogic;
using ValueQueue = System.Collections.Generic.Queue<GameLogic.VariateObject>;
using ValueList = System.Collections.Generic.List<GameLogic.VariateObject>;
using IndexList = System.Collections.Generic.Queue<int>;
using System.Windows.Forms;

public class AttributeValueArray : AttributeObject
{
    public const string NAME_COND_Include        = "包含";
    public const string NAME_COND_NotInclude     = "不包含"; 
    public const string NAME_FUNC_SetValue       = "设置值";
    public const string NAME_FUNC_AddValue       = "增加值";
    public const string NAME_FUNC_AddValueBuf    = "临时增加值";
    public const string NAME_FUNC_SetDesc        = "设置描述";
    public const string NAME_FUNC_SetValueDesc   = "设置描述和值";

    /// <summary>
    /// Live slots; after any add, each value equals the static plus the dynamic part at the same
    /// position.
    /// </summary>
    private List<VariateObject> _valueList = new List<VariateObject>();
    /// <summary>
    /// Names from a NameList config line, used only by reset; slots past its end get empty names.
    /// </summary>
    private List<string> _initNameList = new List<string>();
    /// <summary>
    /// Initial values from a ValueList config line; its count also bounds the loop in
    /// _updateValueList.
    /// </summary>
    private List<double> _initValueList = new List<double>();
    /// <summary>
    /// Persistent part of each slot, index-aligned with _valueList; filled by reset or xml_onLoad.
    /// </summary>
    private List<double> _staticValueList = new List<double>();
    /// <summary>
    /// Temporary part of each slot, changed only by addDynamicValue and undone through the buffer
    /// it writes.
    /// </summary>
    private List<double> _dynamicValueList = new List<double>();

    /// <summary>
    /// Reports the number of slots, not any slot's value.
    /// </summary>
    public override double value { get { return _valueList.Count; } }

    /// <summary>
    /// Comma-joined slot values, e.g. slots 3 and 5 give "3,5"; the trailing comma is removed, and
    /// an empty list gives an empty string.
    /// </summary>
    public override string valueString { get { string str = string.Empty; foreach (VariateObject val in _valueList) { str += val.value.ToString() + ","; } if (str.Length > 0) str = str.Remove(str.Length - 1); return str; } }

    public static Dictionary<string, ConditionData> _condDict;
    public override Dictionary<string, FunctionData> functionDict { get { return _funcDict; } }
    public static Dictionary<string, FunctionData> _funcDict;

    public override Dictionary<string, ConditionData> conditionDict { get { return _condDict; } }
    /// <summary>
    /// Conditions search the slots by value; functions take a 1-based index first, then a
    /// description and/or amount.
    /// </summary>
    static AttributeValueArray()
    {
        _condDict = new Dictionary<string, ConditionData> { 
            { 
                NAME_COND_Include, 
                new ConditionData(NAME_COND_Include,
                                     ValueArgs.Type.Value,
                                     new List<ArgsInputType> { ArgsInputType.Double }, 
                                     (target, args) =>
                                     {
                                         // True when any slot holds exactly args.value, compared
                                         // with double equality.
                                         return (target as AttributeValueArray).getValue(args.value) != null;
                                     },
                                     string.Empty) 
            }, 
            { 
                NAME_COND_NotInclude, 
                new ConditionData(NAME_COND_NotInclude,
                                     ValueArgs.Type.Value,
                                     new List<ArgsInputType> { ArgsInputType.Double }, 
                                     (target, args) =>
                                     {
                                         return (target as AttributeValueArray).getValue(args.value) == null;
                                     },
                                     string.Empty) 
            }
        };
        _funcDict = new Dictionary<string, FunctionData> { 
            { 
                NAME_FUNC_SetValue, 
                new FunctionData(   NAME_FUNC_SetValue,
                                    ValueArgs.Type.IndexValue,
                                    new List<ArgsInputType> { ArgsInputType.UInt, ArgsInputType.Double }, 
                                    (target, args, count, buf) =>
                                    {
                                        return (target as AttributeValueArray).setValue(args.index, args.value);
                                    },
                                    string.Empty) 
            }, 
            { 
                NAME_FUNC_AddValue, 
                new FunctionData(   NAME_FUNC_AddValue,
                                    ValueArgs.Type.IndexValue,
                                    new List<ArgsInputType> { ArgsInputType.UInt, ArgsInputType.Double }, 
                                    (target, args, count, buf) =>
                                    {
                                        return (target as AttributeValueArray).addValue(args.index, args.value);
                                    },
                                    string.Empty) 
            },
            { 
                NAME_FUNC_AddValueBuf, 
                new FunctionData(   NAME_FUNC_AddValueBuf,
                                    ValueArgs.Type.IndexValue,
                                    new List<ArgsInputType> { ArgsInputType.UInt, ArgsInputType.Double }, 
                                    (target, args, count, buf) =>
                                    {
                                        return (target as AttributeValueArray).addDynamicValue(args.index, args.value, buf);
                                    },
                                    string.Empty) 
            },
            { 
                NAME_FUNC_SetDesc, 
                new FunctionData(   NAME_FUNC_SetDesc,
                                    ValueArgs.Type.IndexString,
                                    new List<ArgsInputType> { ArgsInputType.UInt, ArgsInputType.String }, 
                                    (target, args, count, buf) =>
                                    {
                                        return (target as AttributeValueArray).setName(args.index, args.str);
                                    },
                                    string.Empty) 
            }, 
            { 
                NAME_FUNC_SetValueDesc, 
                new FunctionData(   NAME_FUNC_SetValueDesc,
                                    ValueArgs.Type.IndexStringValue,
                                    new List<ArgsInputType> { ArgsInputType.UInt, ArgsInputType.String, ArgsInputType.Double }, 
                                    (target, args, count, buf) =>
                                    {
                                        return (target as AttributeValueArray).set(args.index, args.str, args.value);
                                    },
                                    string.Empty) 
            }, 
        };
    }

    /// <summary>
    /// Parses one config line. "ValueList=10,20,30" splits on '=' into the key and "10,20,30", then
    /// creates slots keyed "0", "1" and "2" holding 10, 20 and 30. Only a ValueList line returns
    /// true; a NameList line is stored but still returns false.
    /// </summary>
    protected override bool _onLoadConfigData(string str)
    {
        bool bLoad = false;
        if (str.Contains("ValueList") && str.Contains("="))
        {
            string[] args = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length >= 2)
            {
                string[] values = args[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < values.Length; i++)
                {
                    string key = i.ToString();
                    // double.Parse throws on a non-numeric entry and uses the current culture's
                    // number format.
                    double dVal = double.Parse(values[i]);
                    _valueList.Add(new VariateObject(key, dVal));
                    _initValueList.Add(dVal);
                }
                bLoad = true;
            }
        }
        else if(str.Contains("NameList") && str.Contains("="))
        {
            string[] args = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length >= 2)
            {
                string[] names = args[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach(string name in names)
                {
                    _initNameList.Add(name);
                }
            }
        }
        return bLoad;
    }

    /// <summary>
    /// Stops at the first registration that fails and returns false; slots registered before it
    /// stay registered.
    /// </summary>
    protected override bool _onInit(LogicManager lm)
    {
        foreach (VariateObject val in _valueList)
        {
            if (!lm.registerLogicVariate(this, val))
                return false;
        }
        return true;
    }

    protected override void xml_onSave(XmlTextWriter xWriter)
    {
        xWriter.WriteStartElement(_name);

        xWriter.WriteAttributeString("count", _valueList.Count.ToString());

        for(int i = 0; i < _valueList.Count; i++)
        {
            xWriter.WriteStartElement("val", _valueList.Count.ToString());

            xWriter.WriteAttributeString("name", _valueList[i].name);
            xWriter.WriteAttributeString("value", _valueList[i].value.ToString());
            // Both parts are saved, so a load restores the static/dynamic split and not only the
            // sum.
            xWriter.WriteAttributeString("static", _staticValueList[i].ToString());
            xWriter.WriteAttributeString("dynamic", _dynamicValueList[i].ToString());

            xWriter.WriteEndElement();
        }

        xWriter.WriteEndElement();
    }
    protected override bool xml_onLoad(XmlReader xReader)
    {
        // Skips to the array's own element, then reads one following element per slot, in the
        // order xml_onSave wrote them.
        do
        {
            if (!xReader.Read())
                break;
        } while (xReader.NodeType != XmlNodeType.Element);


        // Only the live lists are rebuilt; the init lists stay as loaded from config, so a later
        // reset still returns to the config state.
        _valueList.Clear();
        _staticValueList.Clear();
        _dynamicValueList.Clear();
        int iCount = int.Parse(xReader.GetAttribute("count"));
        for (int i = 0; i < iCount; i++)
        {
            do
            {
                if (!xReader.Read())
                    break;
            } while (xReader.NodeType != XmlNodeType.Element);

            _valueList.Add(new VariateObject(xReader.GetAttribute("name"), double.Parse(xReader.GetAttribute("value"))));
            _staticValueList.Add(double.Parse(xReader.GetAttribute("static")));
            _dynamicValueList.Add(double.Parse(xReader.GetAttribute("dynamic")));
        }
        return true;
    }

    /// <summary>
    /// Rebuilds the slots as fresh variates from config. Names are assigned by position, statics
    /// are copied from the initial values, and dynamics are set to zero.
    /// </summary>
    public override void reset()
    {
        _valueList.Clear();
        for (int i = 0; i < _initValueList.Count; i++)
        {
            string name = i >= _initNameList.Count ? string.Empty : _initNameList[i];
            _valueList.Add(new VariateObject(name, _initValueList[i]));
        }
        _staticValueList.Clear();
        _staticValueList.AddRange(_initValueList.ToArray());
        _dynamicValueList.Clear();
        // A new double array of length n holds n zeros, one per initial value.
        _dynamicValueList.AddRange(new double[_initValueList.Count]);
    }

    /// <summary>
    /// 1-based, so grade 1 maps to slot 0; a grade past the last slot returns null.
    /// </summary>
    public VariateObject getValue(int grade)
    {
        grade--;
        if (grade >= _valueList.Count)
            return null;
        else
            return _valueList[grade];
    }
    /// <summary>
    /// Returns the first slot whose value equals the argument exactly, or null if none does.
    /// </summary>
    public VariateObject getValue(double value)
    {
        foreach(VariateObject var in _valueList)
        {
            if (var.value == value)
                return var;
        }
        return null;
    }

    /// <summary>
    /// Index is 1-based, as in the other setters; past the end returns false.
    /// </summary>
    public bool setName(int idx, string name)
    {
        idx--;
        if (idx >= _valueList.Count)
            return false;
        _valueList[idx].name = name;
        return true;
    }
    /// <summary>
    /// Keeps the dynamic part and moves the static part so the sum equals the new value. With
    /// dynamic 5, setting 20 gives static 15. Removing the 5 later leaves 15.
    /// </summary>
    public bool setValue(int idx, double value)
    {
        idx--;
        if (idx >= _valueList.Count)
            return false;
        _staticValueList[idx] = value - _dynamicValueList[idx];
        _valueList[idx].value = value;
        return true;
    }
    public bool set(int idx, string name, double value)
    {
        idx--;
        if (idx >= _valueList.Count)
            return false;
        _valueList[idx].name = name;
        _staticValueList[idx] = value - _dynamicValueList[idx];
        _valueList[idx].value = value;
        return true;
    }

    /// <summary>
    /// Adds to the persistent part, then recomputes every slot. Static 10 plus dynamic 2, after
    /// adding 3, gives value 15.
    /// </summary>
    public bool addValue(int idx, double add)
    {
        idx--;
        if (idx >= _staticValueList.Count)
            return false;
        _staticValueList[idx] += add;
        _updateValueList();
        return true;
    }
    /// <summary>
    /// Adds to the temporary part. If a buffer is given, it also writes an entry that calls this
    /// same function with the same index and the negated amount, so adding 4 at index 2 records
    /// index 2 with -4.
    /// </summary>
    public bool addDynamicValue(int idx, double add, FunctionEntry buf)
    {
        idx--;
        if (idx >= _dynamicValueList.Count)
            return false;
        _dynamicValueList[idx] += add;
        _updateValueList();

        if (buf != null)
        {
            ValueArgs args = new ValueArgs();
            // idx was made 0-based above, so 1 is added back to store the 1-based index the
            // function expects.
            args.index = idx + 1;
            args.value = -add;
            buf.set(createIndexNode(), _funcDict[NAME_FUNC_AddValueBuf], args, string.Empty, false);
        }

        return true;
    }

    /// <summary>
    /// Reapplies static plus dynamic to each slot; the loop runs to the initial-value count, so all
    /// lists must be at least that long.
    /// </summary>
    private void _updateValueList()
    {
        for (int i = 0; i < _initValueList.Count; i++)
        {
            _valueList[i].value = _staticValueList[i] + _dynamicValueList[i];
        }
    }
}
