/*
 * Holds a string attribute next to a numeric variate that is 0 when the string is empty and 1
 * otherwise; only the variate is registered with the logic manager, so it sees the string as a
 * number. Static tables offer string conditions (equality and containment in both directions) and
 * one set function. set fires the change event with the previous string, and the value saves to
 * and loads from a single XML attribute.
 */
using UnityEngine;
using System.Collections.Generic;
using GameLogic;

public class AttributeString : AttributeObject
{
    public const string NAME_COND_Equal = "等于";
    public const string NAME_COND_Unequal = "不等于";
    public const string NAME_COND_Include = "包含";
    public const string NAME_COND_NotInclude = "不包含";
    public const string NAME_COND_BeIncluded = "被包含";
    public const string NAME_COND_NotBeIncluded = "不被包含";
    public const string NAME_FUNC_Set = "置为";

    /// <summary>
    /// Handlers receive the old string; the new one is already stored when they run.
    /// </summary>
    public delegate void onValueChanged(string old);

    public event onValueChanged onValueChangedEvent;

    private string _sVal = string.Empty;
    private VariateObject _value = new VariateObject();

    public override double value
    {
        get { return _value.value; }
        // A number is stored as its ToString text: writing 0 gives "0", which is non-empty, so
        // reading value back yields 1.
        set { _set(value); }
    }
    public override string valueString
    {
        get { return _sVal; }
        set { set(value); }
    }
    public static Dictionary<string, ConditionData> _condDict = new Dictionary<string, ConditionData>()
    {
        {
        NAME_COND_Equal, 
        new ConditionData(NAME_COND_Equal, ValueArgs.Type.String, new List<ArgsInputType>() {ArgsInputType.String},
            delegate(ILogicObject target, ValueArgs args)
            {
                return (target as AttributeString)._sVal == args.str;
            })
        },
        {
        NAME_COND_Unequal, 
        new ConditionData(NAME_COND_Unequal, ValueArgs.Type.String, new List<ArgsInputType>() {ArgsInputType.String},
            delegate(ILogicObject target, ValueArgs args)
            {
                return (target as AttributeString)._sVal != args.str;
            })
        },
        {
        NAME_COND_Include, 
        new ConditionData(NAME_COND_Include, ValueArgs.Type.String, new List<ArgsInputType>() {ArgsInputType.String},
            delegate(ILogicObject target, ValueArgs args)
            {
                // Include asks whether the stored string contains the argument; the be-included
                // pair reverses the roles. With stored "ab" and argument "abc", include is false
                // and be-included is true.
                return (target as AttributeString)._sVal.Contains(args.str);
            })
        },
        {
        NAME_COND_NotInclude, 
        new ConditionData(NAME_COND_NotInclude, ValueArgs.Type.String, new List<ArgsInputType>() {ArgsInputType.String},
            delegate(ILogicObject target, ValueArgs args)
            {
                return !(target as AttributeString)._sVal.Contains(args.str);
            })
        },
        {
        NAME_COND_BeIncluded, 
        new ConditionData(NAME_COND_BeIncluded, ValueArgs.Type.String, new List<ArgsInputType>() {ArgsInputType.String},
            delegate(ILogicObject target, ValueArgs args)
            {
                // An empty stored string is contained in every argument, so this holds whenever
                // the string is empty.
                return args.str.Contains((target as AttributeString)._sVal);
            })
        },
        {
        NAME_COND_NotBeIncluded, 
        new ConditionData(NAME_COND_NotBeIncluded, ValueArgs.Type.String, new List<ArgsInputType>() {ArgsInputType.String},
            delegate(ILogicObject target, ValueArgs args)
            {
                return !args.str.Contains((target as AttributeString)._sVal);
            })
        },

    };
    public static Dictionary<string, FunctionData> _funcDict = new Dictionary<string, FunctionData>()
    {
        {
        NAME_FUNC_Set, 
        new FunctionData(NAME_FUNC_Set, ValueArgs.Type.String, new List<ArgsInputType>() {ArgsInputType.String},
            delegate(ILogicObject target, ValueArgs args, int count, FunctionEntry buf)
            {
                return (target as AttributeString).set(args.str);
            })
        },
    };
    public override Dictionary<string, FunctionData> functionDict
    {
        get { return _funcDict; }
    }
    public override Dictionary<string, ConditionData> conditionDict
    {
        get { return _condDict; }
    }

    protected override bool _onInit(LogicManager lm)
    {
        return lm.registerLogicVariate(this, _value) ;
    }
    protected override void xml_onSave(System.Xml.XmlTextWriter xWriter)
    {
        xWriter.WriteStartElement(_name);
        xWriter.WriteAttributeString("value", _sVal);
        xWriter.WriteEndElement();
    }
    /// <summary>
    /// Skips to the next element start and reads its value attribute; unlike set, loading fires no
    /// event.
    /// </summary>
    protected override bool xml_onLoad(System.Xml.XmlReader xReader)
    {
        do
        {
            xReader.Read();
        }
        while (xReader.NodeType != System.Xml.XmlNodeType.Element);
        _sVal = xReader.GetAttribute("value");
        _value.value = _sVal == string.Empty ? 0 : 1;
        return true;
    }

    public override void reset()
    {
        // Clears both parts without firing the change event.
        _sVal = string.Empty;
        _value.value = 0;
    }

    public bool set(string s)
    {
        // String != compares by value, so setting the same text again returns false and fires
        // nothing.
        if (_sVal != s)
        {
            // The flag is updated before the event, so handlers already see the new numeric value.
            _value.value = s == string.Empty ? 0 : 1;
            string old = _sVal;
            _sVal = s;
            if (onValueChangedEvent != null)
                onValueChangedEvent(old);
            return true;
        }
        return false;
    }
    bool _set(double d)
    {
        return set(d.ToString());
    }
}
