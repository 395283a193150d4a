/*
 * Stores a single true/false attribute and mirrors it into a numeric logic variate, where true is
 * 1 and false is 0, so that numeric rule code can read it. The static tables give rule code two
 * comparisons and one setter, and each of these casts its target to AttributeBool. `_onInit`
 * registers the numeric mirror with the LogicManager. Every write path keeps the flag and the
 * mirror in step. Only `set` raises the change event, and it does so only on a real transition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;

using ValueQueue = System.Collections.Generic.Queue<GameLogic.VariateObject>;
using ValueList = System.Collections.Generic.List<GameLogic.VariateObject>;
using IndexList = System.Collections.Generic.Queue<int>;
using System.Windows.Forms;
using GameLogic;

public class AttributeBool : AttributeObject
{
    /// <summary>
    /// Raised from `set` with the new value, and only when the value actually differs from the old
    /// one.
    /// </summary>
    public delegate void onValueChanged(bool val);
    public event onValueChanged onValueChangedEvent;

    public const string NAME_COND_Equal         = "等于";
    public const string NAME_COND_Unequal       = "不等于";
    public const string NAME_FUNC_Set           = "置为";

    /// <summary>
    /// The authoritative flag; `_value` below is its numeric copy and must be updated with it.
    /// </summary>
    private bool _bVal = false;

    private VariateObject _value = new VariateObject();
    /// <summary>
    /// Any nonzero double counts as true, e.g. 0.5 sets true and 0 sets false.
    /// </summary>
    public override double value { get { return _value.value; } set { _set(value); } }

    /// <summary>
    /// Reads back as "True" or "False", since bool.ToString capitalises; the setter accepts either
    /// case.
    /// </summary>
    public override string valueString { get { return _bVal.ToString(); } set { _set(value); } }

    public static Dictionary<string, ConditionData> _condDict;
    public override Dictionary<string, FunctionData> functionDict { get { return _funcDict; } }
    public static Dictionary<string, FunctionData> _funcDict;

    public override Dictionary<string, ConditionData> conditionDict { get { return _condDict; } }
    /// <summary>
    /// Builds the shared condition and function tables once for the type; every instance returns
    /// the same dictionaries.
    /// </summary>
    static AttributeBool()
    {
        _condDict = new Dictionary<string, ConditionData>
        {
            { 
                NAME_COND_Equal, 
                new ConditionData(NAME_COND_Equal,
                                     ValueArgs.Type.Bool,
                                     new List<ArgsInputType> { ArgsInputType.Bool }, 
                                     (target, args) =>
                                     {
                                         return (target as AttributeBool)._bVal == args.boolean;
                                     },
                                     string.Empty) 
            }, 
            { 
                NAME_COND_Unequal, 
                new ConditionData(NAME_COND_Unequal,
                                     ValueArgs.Type.Bool,
                                     new List<ArgsInputType> { ArgsInputType.Bool }, 
                                     (target, args) =>
                                     {
                                         return (target as AttributeBool)._bVal != args.boolean;
                                     },
                                     string.Empty) 
            },
        };
        _funcDict = new Dictionary<string, FunctionData>
        {
            { 
                NAME_FUNC_Set, 
                new FunctionData(   NAME_FUNC_Set,
                                    ValueArgs.Type.Bool,
                                    new List<ArgsInputType> { ArgsInputType.Bool }, 
                                    (target, args, count, buf) =>
                                    {
                                        // Returns whether the flag changed, so setting an
                                        // already-equal value reports false.
                                        return (target as AttributeBool).set(args.boolean);
                                    },
                                    string.Empty) 
            }
        };
    }

    protected override bool _onInit(LogicManager lm)
    {
        // Registers the numeric mirror rather than the bool, so the manager sees 1 or 0.
        return lm.registerLogicVariate(this, _value);
    }

    protected override void xml_onSave(XmlTextWriter xWriter)
    {
        xWriter.WriteStartElement(_name);

        // bool.ToString output is what bool.Parse accepts on load, so the value round-trips.
        xWriter.WriteAttributeString("value", _bVal.ToString());
        xWriter.WriteEndElement();
    }
    protected override bool xml_onLoad(XmlReader xReader)
    {
        // Skips forward to the next element, the one written by xml_onSave, or stops if the reader
        // runs out.
        do
        {
            if (!xReader.Read())
                break;
        } while (xReader.NodeType != XmlNodeType.Element);

        // Assigns the fields directly instead of calling set, so loading raises no change event; a
        // missing or malformed attribute makes bool.Parse throw.
        _bVal = bool.Parse(xReader.GetAttribute("value"));
        _value.value = _bVal? 1 : 0;
        return true;
    }

    public override void reset()
    {
        // Like loading, reset writes the fields directly and notifies no listeners.
        _bVal = false;
        _value.value = 0;
    }

    public bool set(bool b)
    {
        // An unchanged value returns false without raising the event.
        if (_bVal != b)
        {
            _bVal = b;
            _value.value = b? 1: 0;
            if (onValueChangedEvent != null)
                onValueChangedEvent(b);
            return true;
        }
        else
            return false;
    }
    private bool _set(double d)
    {
        return set(d == 0? false: true);
    }
    /// <summary>
    /// Any text other than "true" or "false" in any case leaves the state alone and returns false.
    /// </summary>
    private bool _set(string s)
    {
        if (string.Equals(s, "true", StringComparison.OrdinalIgnoreCase))
        {
            return set(true);
        }
        else if (string.Equals(s, "false", StringComparison.OrdinalIgnoreCase))
        {
            return set(false);
        }
        else
            return false;
    }
}
