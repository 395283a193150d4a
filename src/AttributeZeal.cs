/*
 * Models a graded resource: a value held between 0 and the cap of the highest allowed grade, where
 * the grade is the band of a threshold list that the value falls in. Config lines fill in the
 * thresholds and base rates, and reset and initMaxGrade set the starting state. up, down, the
 * value setter and the function entries all send changes through _addValue, which clamps, fires
 * the value event, and works out the grade and recovery step again when the value leaves its band.
 * Dynamic modifiers for consumption, recovery speed and max grade are kept apart from the
 * configured bases, and all of them are written by xml_onSave and read back by xml_onLoad.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using GameLogic;
using UnityEngine;

public class AttributeZeal : AttributeObject
{
    /// <summary>
    /// Named conditions the logic layer can test against this attribute, as bounds on the current
    /// grade or on the max grade. The range forms compare inclusively against valueList[0] and
    /// valueList[1], and the out-of-range forms are their exact complement. Each lambda casts the
    /// target to AttributeZeal, so these conditions must only be run on one.
    /// </summary>
    public static Dictionary<string, ConditionData> _condDict = new Dictionary<string, ConditionData>()
    {
        {NAME_COND_GradeGreaterEqual, new ConditionData(NAME_COND_GradeGreaterEqual, ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Int}, (target, args) => {return (target as AttributeZeal).grade >= args.value;})},
        {NAME_COND_GradeLessEqual, new ConditionData(NAME_COND_GradeLessEqual, ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Int} , (target, args) => {return (target as AttributeZeal).grade <= args.value;})},
        {NAME_COND_GradeInRange, new ConditionData(NAME_COND_GradeInRange, ValueArgs.Type.ValueArray, new List<ArgsInputType>() { ArgsInputType.UIntRange } , (target, args) => {return (target as AttributeZeal).grade >= args.valueList[0] && (target as AttributeZeal).grade <= args.valueList[1];})},
        {NAME_COND_GradeOutRange, new ConditionData(NAME_COND_GradeOutRange, ValueArgs.Type.ValueArray, new List<ArgsInputType>() { ArgsInputType.UIntRange } , (target, args) => {return (target as AttributeZeal).grade < args.valueList[0] || (target as AttributeZeal).grade > args.valueList[1];})},

        {NAME_COND_MaxGradeGreaterEqual, new ConditionData(NAME_COND_MaxGradeGreaterEqual, ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Int} , (target, args) => {return (target as AttributeZeal).maxGrade >= args.value;})},
        {NAME_COND_MaxGradeLessEqual, new ConditionData(NAME_COND_MaxGradeLessEqual, ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Int} , (target, args) => {return (target as AttributeZeal).maxGrade <= args.value;})},
        {NAME_COND_MaxGradeInRange, new ConditionData(NAME_COND_MaxGradeInRange, ValueArgs.Type.ValueArray, new List<ArgsInputType>() { ArgsInputType.UIntRange } , (target, args) => {return (target as AttributeZeal).maxGrade >= args.valueList[0] && (target as AttributeZeal).maxGrade <= args.valueList[1];})},
        {NAME_COND_MaxGradeOutRange, new ConditionData(NAME_COND_MaxGradeOutRange, ValueArgs.Type.ValueArray, new List<ArgsInputType>() { ArgsInputType.UIntRange } , (target, args) => {return (target as AttributeZeal).maxGrade < args.valueList[0] || (target as AttributeZeal).maxGrade > args.valueList[1];})}
    };

    /// <summary>
    /// Named functions the logic layer can run; each multiplies the argument by count before
    /// applying it, so a count of 3 with value 5 applies 15. All but the value-ratio one pass buf
    /// on, so the callee can record an entry that reverses the change.
    /// </summary>
    public static Dictionary<string, FunctionData> _funcDict = new Dictionary<string, FunctionData>()
    {
       {NAME_FUNC_AddDownValue, new FunctionData(NAME_FUNC_AddDownValue, ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Double}, (target, args, count, buf) => {return (target as AttributeZeal).addDynamicDownValue(args.value * count, buf);})},
       {NAME_FUNC_AddUpTimeRatio, new FunctionData(NAME_FUNC_AddUpTimeRatio, ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Ratio}, (target, args, count, buf) => {return (target as AttributeZeal).addUpTimeRatio(args.value * count, buf);})},
       {NAME_FUNC_AddMaxGrade, new FunctionData(NAME_FUNC_AddMaxGrade, ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Int}, (target, args, count, buf) => {return (target as AttributeZeal).addDynamicMaxGrade(args.value * count, buf);})},
       {NAME_FUNC_AddValueRatio,     new FunctionData(NAME_FUNC_AddValueRatio, ValueArgs.Type.Value, new List<ArgsInputType>() { ArgsInputType.Ratio}, (target, args, count, buf) => {return (target as AttributeZeal).addValueWithRatio(args.value * count);})}
    };

    public const string NAME_COND_GradeGreaterEqual = "大于等于";
    public const string NAME_COND_GradeLessEqual = "小于等于";
    public const string NAME_COND_GradeInRange = "范围内";
    public const string NAME_COND_GradeOutRange = "范围外";

    public const string NAME_COND_MaxGradeGreaterEqual = "上限大于等于";
    public const string NAME_COND_MaxGradeLessEqual = "上限小于等于";
    public const string NAME_COND_MaxGradeInRange = "上限范围内";
    public const string NAME_COND_MaxGradeOutRange = "上限范围外";

    public const string NAME_FUNC_AddDownValue = "增加消耗值";
    public const string NAME_FUNC_AddUpTimeRatio = "增加恢复速率";
    public const string NAME_FUNC_AddMaxGrade = "增加等级上限";
    public const string NAME_FUNC_AddValueRatio = "按比增加值";

    public delegate void onValueChanged(double oldVal, double newVal);
    public event onValueChanged onValueChangedEvent;
    public delegate void onGradeChanged(int oldGrade, int newGrade);
    public event onGradeChanged onGradeChangedEvent;

    /// <summary>
    /// The three variates registered with the LogicManager in _onInit; grade and max grade are
    /// stored as doubles and read back truncated to int.
    /// </summary>
    VariateObject _maxGrade = new VariateObject("MaxGrade", 0);
    VariateObject _val = new VariateObject("Value", 0);
    VariateObject _grade = new VariateObject();

    /// <summary>
    /// Grade thresholds with a leading 0: config GradeList=10,20,30 gives [0,10,20,30], so grade 2
    /// covers values above 10 up to 20, and grade 3 caps the value at 30.
    /// </summary>
    List<double> _gradeList = new List<double>();
    double _downValue;
    double _upValue;
    double _upTime;
    bool _active = false;
    protected int _dot = DEFAULT_DOT;

    //重置后使用的值
    double _initMaxGrade = 1;
    /// <summary>
    /// The current grade's cap is regained in _upTime up() calls, where _upTime is _initUpTime
    /// divided by _upTimeRatio; the dynamic fields are offsets added to the configured bases.
    /// </summary>
    double _initUpTime;
    double _initDownValue;
    double _upTimeRatio = 1;
    double _dynamicDownValue = 0;
    double _dynamicMaxGrade = 0;

    public override double value
    {
        get
        {
            return _val.value;
        }
        set
        {
            // Assigning passes the difference to _addValue, so the new value is clamped and the
            // change and grade events fire as for any other change.
            _addValue(value - _val.value);
        }
    }

    public int maxGrade
    {
        get
        {
            return (int)_maxGrade.value;
        }
    }

    public double maxValue
    {
        get
        {
            // Cap of the highest allowed grade: the upper clamp in _addValue and the base for
            // addValueWithRatio. _gradeList must already be loaded, or the index is out of range.
            return _gradeList[(int)_maxGrade.value];
        }
    }

    public int grade
    {
        get
        {
            return (int)_grade.value;
        }
    }

    public int upTime
    {
        get
        {
            return (int)_upTime;
        }
    }

    public double upValue
    {
        get
        {
            return _upValue;
        }
    }

    public double downValue
    {
        get
        {
            return _downValue;
        }
    }

    public override string valueString
    {
        get
        {
            // Builds value:grade/maxGrade, then thresholds from index 1 onward, then the up and
            // down steps, e.g. 15:2/3 (10,20,30)[Up:2]  [Down:1]; index 1 exists once a GradeList
            // line has been read.
            string ret = _val.value + ":" + _grade.value + "/" + _maxGrade.value + " (" + _gradeList[1].ToString();
            for (int i = 2; i < _gradeList.Count; i++)
            {
                ret = ret + "," + _gradeList[i].ToString();
            }
            ret = ret + ")";
            ret = ret + "[Up:" + upValue.ToString() + "]  ";
            ret = ret + "[Down:" + downValue.ToString() + "]";
            return ret;
        }
    }

    public bool active
    {
        get
        {
            return _active;
        }
        set
        {
            _active = value;
        }
    }

    public override Dictionary<string, GameLogic.FunctionData> functionDict { get { return _funcDict; } }
    public override Dictionary<string, GameLogic.ConditionData> conditionDict {  get { return _condDict; } }

    /// <summary>
    /// 重置为初始化的值
    /// </summary>
    public override void reset()
    {
        // Clears every dynamic modifier. Grade and max grade go to the configured start max grade,
        // and the value to that grade's full cap. The recovery step is then recomputed for that
        // grade.
        _active = false;
        _upTimeRatio = 1;
        _dynamicDownValue = 0;
        _dynamicMaxGrade = 0;
        _downValue = _initDownValue;
        _maxGrade.value = _initMaxGrade;
        _grade.value = _maxGrade.value;
        _val.value = maxValue;
        _updateUpTime();
    }

    protected override bool _onLoadConfigData(string str)
    {
        // Keys are matched by substring in this order, so a line naming several keys is handled by
        // the first match. A missing value after '=' is ignored, while a non-numeric one makes
        // Parse throw.
        if (str.Contains("DownValue") && str.Contains("="))
        {
            string[] split = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length >= 2)
            {
                _initDownValue = double.Parse(split[1]);
            }
        }
        else if (str.Contains("UpTime") && str.Contains("="))
        {
            string[] split = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length >= 2)
            {
                _initUpTime = double.Parse(split[1]);
            }
        }
        else if (str.Contains("Dot") && str.Contains("="))
        {
            string[] split = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length >= 2)
            {
                _dot = int.Parse(split[1]);
            }
        }
        else if (str.Contains("GradeList") && str.Contains("="))
        {
            string[] split = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length >= 2)
            {
                string[] strs = split[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Each GradeList line appends a fresh 0 and its numbers to the existing list. With
                // no numbers, double.MaxValue is added as the only cap, so grade 1 is unbounded.
                _gradeList.Add(0);
                if (strs != null)
                {
                    for (int i = 0; i < strs.Length; i++)
                    {
                        _gradeList.Add(double.Parse(strs[i]));
                    }
                }
                if (_gradeList.Count == 1)
                {
                    _gradeList.Add(double.MaxValue);
                }
                // reset reads _initDownValue and _initUpTime as they are at this point, so
                // DownValue and UpTime lines must come before GradeList to reach the loaded state.
                reset();
            }
        }
        return true;
    }

    protected override bool _onInit(LogicManager lm)
    {
        // Registers grade, max grade and value in that order, stopping at the first registration
        // that fails.
        return lm.registerLogicVariate(this, _grade) 
            && lm.registerLogicVariate(this, _maxGrade) 
            && lm.registerLogicVariate(this, _val);
    }

    protected override void xml_onSave(XmlTextWriter xWriter)
    {
        // Max grade itself is not written; xml_onLoad rebuilds it from initMaxGrade and
        // dynamicMaxGrade.
        xWriter.WriteStartElement(_name);
        xWriter.WriteAttributeString("grade", _grade.value.ToString());
        xWriter.WriteAttributeString("initMaxGrade", _initMaxGrade.ToString());
        xWriter.WriteAttributeString("value", _val.value.ToString());
        xWriter.WriteAttributeString("downValue", _downValue.ToString());
        xWriter.WriteAttributeString("upValue", _upValue.ToString());
        xWriter.WriteAttributeString("upTime", _upTime.ToString());
        xWriter.WriteAttributeString("dynamicDown", _dynamicDownValue.ToString());
        xWriter.WriteAttributeString("dynamicMaxGrade", _dynamicMaxGrade.ToString());
        xWriter.WriteAttributeString("upTimeRatio", _upTimeRatio.ToString());
        xWriter.WriteEndElement();
    }

    protected override bool xml_onLoad(XmlReader xReader)
    {
        // Skips to the next element node, expected to be the one xml_onSave wrote. Every attribute
        // must be present, because double.Parse throws on the null that GetAttribute returns for a
        // missing one.
        do
        {
            if (!xReader.Read())
                break;
        } while (xReader.NodeType != XmlNodeType.Element);

        _grade.value = double.Parse(xReader.GetAttribute("grade"));
        _initMaxGrade = double.Parse(xReader.GetAttribute("initMaxGrade"));
        _val.value = double.Parse(xReader.GetAttribute("value"));
        _downValue = double.Parse(xReader.GetAttribute("downValue"));
        _upValue = double.Parse(xReader.GetAttribute("upValue"));
        _upTime = double.Parse(xReader.GetAttribute("upTime"));
        _dynamicDownValue = double.Parse(xReader.GetAttribute("dynamicDown"));
        _dynamicMaxGrade = double.Parse(xReader.GetAttribute("dynamicMaxGrade"));
        _upTimeRatio = double.Parse(xReader.GetAttribute("upTimeRatio"));
        // Up time and step are restored as saved rather than recomputed; only max grade is
        // rebuilt, and grade and value are lowered if the new max is below the saved grade.
        _updateMaxGrade();
        return true;
    }

    public void up()
    {
        // One recovery tick: adds _upValue, clamped to maxValue.
        _addValue(_upValue);
    }

    public void down()
    {
        // One consumption tick: subtracts _downValue, clamped at 0.
        _addValue(-_downValue);
    }

    /// <summary>
    /// 增加回复速度加权比率
    /// </summary>
    public bool addUpTimeRatio(double add, FunctionEntry buf = null)
    {
        // add is a percentage: 50 raises the ratio from 1 to 1.5, so an _initUpTime of 10 becomes
        // 6.67 and, with a cap of 20, the step rises from 2 to 3.
        _upTimeRatio += add/100d;
        _updateUpTime();
        // With buf given, stores this same function with the negated amount, so running that entry
        // later takes the same percentage back off.
        if (buf != null)
        {
            ValueArgs varg = new ValueArgs();
            varg.value = -add;
            buf.set(createIndexNode(), _funcDict[NAME_FUNC_AddUpTimeRatio], varg);
        }
        return true;
    }

    public bool addDynamicDownValue(double add, FunctionEntry buf = null)
    {
        // The offset accumulates and the effective cost is rebuilt from base plus offset, floored
        // at 0. Reversing an offset therefore restores the earlier cost even after the floor was
        // hit.
        _dynamicDownValue += add;
        _downValue = _dynamicDownValue + _initDownValue;
        if (_downValue < 0)
        {
            _downValue = 0;
        }
        if (buf != null)
        {
            ValueArgs varg = new ValueArgs();
            varg.value = -add;
            buf.set(createIndexNode(), _funcDict[NAME_FUNC_AddDownValue], varg);
        }
        return true;
    }

    public bool addDynamicMaxGrade(double add, FunctionEntry buf = null)
    {
        _dynamicMaxGrade += add;
        // The offset may be fractional or negative; _updateMaxGrade clamps the sum.
        _updateMaxGrade();
        if (buf != null)
        {
            ValueArgs varg = new ValueArgs();
            varg.value = -add;
            buf.set(createIndexNode(), _funcDict[NAME_FUNC_AddMaxGrade], varg);
        }
        return true;
    }

    public bool addValueWithRatio(double add)
    {
        // add is a percentage of the current cap: with maxValue 30, an add of 10 adds 3. No undo
        // entry is recorded.
        _addValue(maxValue * add / 100d);
        return true;
    }

    public void initMaxGrade(int grade)
    {
        // Only the upper bound is enforced, at the last threshold index. The max-grade offset is
        // cleared, the grade is set to the new max, and the value is filled to its cap without
        // firing events.
        if (grade >= _gradeList.Count)
        {
            grade = _gradeList.Count - 1;
        }
        _initMaxGrade = grade;
        _dynamicMaxGrade = 0;
        _maxGrade.value = _initMaxGrade;
        _grade.value = _maxGrade.value;
        _val.value = _gradeList[grade];
        _updateUpTime();
    }

    void _addValue(double add)
    {
        double oldVal = _val.value;
        double maxVal = maxValue;
        _val.value += add;
        // Clamped to the range 0 to maxValue; if the value did not move, as when adding to a full
        // value, no events fire.
        if (_val.value > maxVal)
        {
            _val.value = maxVal;
        }
        else if ( _val.value < 0)
        {
            _val.value = 0;
        }
        if (oldVal != _val.value)
        {
            int oldGrade = (int)_grade.value;
            // The value event fires before the grade is worked out again, so its handlers still
            // see the old grade and up step.
            if (onValueChangedEvent != null)
            {
                onValueChangedEvent(oldVal, _val.value);
            }
            // Leaving the band above _gradeList[oldGrade-1] up to _gradeList[oldGrade] triggers a
            // grade update: with [0,10,20,30], going from 15 to 25 moves grade 2 to 3. A value of
            // exactly 0 at grade 1 also enters here, so the grade event can carry equal old and
            // new grades.
            if (_val.value > _gradeList[oldGrade] || _val.value <= _gradeList[oldGrade - 1])
            {
                _onUpdateGrade();
                _updateUpTime();
                int newGrade = (int)_grade.value;
                if (onGradeChangedEvent != null)
                {
                    onGradeChangedEvent(oldGrade, newGrade);
                }
            }
        }
    }

    void _updateUpTime()
    {
        // Example: _initUpTime 10, ratio 1 and cap 20 give a step of 2. A non-positive _upTime
        // makes one tick fill the whole cap.
        _upTime = _initUpTime / _upTimeRatio;
        double curMaxVal = _gradeList[(int)_grade.value];
        _upValue = _upTime <= 0 ? curMaxVal : curMaxVal / _upTime;
    }

    void _updateMaxGrade()
    {
        // The effective max grade is base plus offset, kept between 1 and the last threshold
        // index.
        _maxGrade.value = _dynamicMaxGrade + _initMaxGrade;
        if ((int)_maxGrade.value >= _gradeList.Count)
        {
            _maxGrade.value = _gradeList.Count - 1;
        }
        else if (_maxGrade.value < 1)
        {
            _maxGrade.value = 1;
        }
        // If the max falls below the current grade, the grade follows it and the value is set to
        // that grade's full cap, without firing the change events.
        if (_maxGrade.value < _grade.value)
        {
            _grade.value = _maxGrade.value;
            _val.value = _gradeList[(int)_grade.value];
            _updateUpTime();
        }
    }

    void _onUpdateGrade()
    {
        // Takes the lowest grade whose threshold is at or above the value; if the value exceeds
        // every threshold, the grade is left unchanged.
        for (int i = 1; i < _gradeList.Count; i++)
        {
            if ( _val.value <= _gradeList[i])
            {
                _grade.value = i;
                return;
            }
        }
    }
}
