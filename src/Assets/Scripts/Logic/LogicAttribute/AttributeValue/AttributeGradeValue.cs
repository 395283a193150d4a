/*
 * Tracks a numeric attribute whose current value falls into one of several grade segments, which
 * are set by an ascending list of boundary points. It exposes that grade, the offset inside the
 * segment and the segment width as registered logic variates. Boundaries come from config text or
 * a save file and are rebuilt by _onReset. Each boundary is a static part plus a dynamic part, and
 * their sum forms the effective list used for lookups. Every change to boundaries or value ends in
 * _onValueUpdated, which re-derives the grade and raises onGradeChangedEvent when it moves. Named
 * conditions and functions in static dictionaries let data-driven logic test grades and adjust
 * values or boundaries, and dynamic changes can record their own inverse in a buffer.
 */
using GameLogic;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;



public class AttributeGradeValue : AttributeValue
{   //级别修正值属性的条件与方法
    /// <summary>
    /// Condition names added on top of the inherited value conditions; they compare the grade index
    /// rather than the value, and the two range forms take an inclusive low and high bound.
    /// </summary>
    public const string NAME_COND_GradeEqual = "级别等于";
    public const string NAME_COND_GradeGreaterEqual = "级别大于等于";
    public const string NAME_COND_GradeLessEqual = "级别小于等于";
    public const string NAME_COND_GradeInRange = "级别范围内";
    public const string NAME_COND_GradeOutRange = "级别范围外";
    /// <summary>
    /// Function names for shifting a single boundary point: the first changes its static part, the
    /// second its dynamic part and can record an undo entry.
    /// </summary>
    public const string NAME_FUNC_AddGradeRange = "级别范围增加";
    public const string NAME_FUNC_AddGradeRangeBuf = "级别范围临时增加";

    /// <summary>
    /// Per-grade coefficient array read by getCoeff; stays null until bindCoeff accepts an array
    /// whose count matches the number of grade segments.
    /// </summary>
    private AttributeValueArray _coeff = null;
    /// <summary>
    /// Set when config text gives an explicit max or min; while set, boundary changes no longer
    /// overwrite that limit, and _onReset or setRange append a locked max as an extra boundary if
    /// the list ends below it.
    /// </summary>
    private bool _lockValueMax = false;
    private bool _lockValueMin = false;

    /// <summary>
    /// Shared by all instances and filled once in the static constructor; the dictionary properties
    /// below return these same objects.
    /// </summary>
    public static Dictionary<string, ConditionData> _condDictEx = null;
    public static Dictionary<string, FunctionData> _funcDictEx = null;

    static AttributeGradeValue()
    {   //根据格式创建条件等于
        // Each condition casts the target and compares either _cur or _grade with the parsed
        // argument; in-range checks are inclusive at both ends and out-range checks strict, so for
        // bounds 2 and 4 a grade of 4 is in range and not out of range.
        _condDictEx = new Dictionary<string, ConditionData>()
        {
            { NAME_COND_Equal, new ConditionData(NAME_COND_Equal, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Double }, (target, args) => (target as AttributeGradeValue)._cur.value == args.value) },
            { NAME_COND_Unequal, new ConditionData(NAME_COND_Unequal, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Double }, (target, args) => (target as AttributeGradeValue)._cur.value != args.value) },   
            { NAME_COND_Greater, new ConditionData(NAME_COND_Greater, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Double }, (target, args) => (target as AttributeGradeValue)._cur.value > args.value) },
            { NAME_COND_Less, new ConditionData(NAME_COND_Less, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Double }, (target, args) => (target as AttributeGradeValue)._cur.value < args.value) },
            { NAME_COND_GreaterEqual, new ConditionData(NAME_COND_GreaterEqual, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Double }, (target, args) => (target as AttributeGradeValue)._cur.value >= args.value) },
            { NAME_COND_LessEqual, new ConditionData(NAME_COND_LessEqual, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Double }, (target, args) => (target as AttributeGradeValue)._cur.value <= args.value) },
            { NAME_COND_InRange, new ConditionData(NAME_COND_InRange, ValueArgs.Type.ValueArray, new List<ArgsInputType>()
                { ArgsInputType.DoubleRange }, (target, args) => (target as AttributeGradeValue)._cur.value >= args.valueList[0] && (target as AttributeGradeValue)._cur.value <= args.valueList[1]) },
            { NAME_COND_OutRange, new ConditionData(NAME_COND_OutRange, ValueArgs.Type.ValueArray, new List<ArgsInputType>()
                { ArgsInputType.DoubleRange }, (target, args) => (target as AttributeGradeValue)._cur.value < args.valueList[0] || (target as AttributeGradeValue)._cur.value > args.valueList[1]) },
            { NAME_COND_GradeEqual, new ConditionData(NAME_COND_GradeEqual, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Int }, (target, args) => (target as AttributeGradeValue)._grade.value == args.value) },
            { NAME_COND_GradeGreaterEqual, new ConditionData(NAME_COND_GradeGreaterEqual, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Int }, (target, args) => (target as AttributeGradeValue)._grade.value >= args.value) },
            { NAME_COND_GradeLessEqual, new ConditionData(NAME_COND_GradeLessEqual, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Int }, (target, args) => (target as AttributeGradeValue)._grade.value <= args.value) },
            { NAME_COND_GradeInRange, new ConditionData(NAME_COND_GradeInRange, ValueArgs.Type.ValueArray, new List<ArgsInputType>()
                { ArgsInputType.IntRange }, (target, args) => (target as AttributeGradeValue)._grade.value >= args.valueList[0] && (target as AttributeGradeValue)._grade.value <= args.valueList[1]) },
            { NAME_COND_GradeOutRange, new ConditionData(NAME_COND_GradeOutRange, ValueArgs.Type.ValueArray, new List<ArgsInputType>()
                { ArgsInputType.IntRange }, (target, args) => (target as AttributeGradeValue)._grade.value < args.valueList[0] || (target as AttributeGradeValue)._grade.value > args.valueList[1]) },
        };
        //根据格式创建方法
        _funcDictEx = new Dictionary<string, FunctionData>()
        {
            { NAME_FUNC_AddValue, new FunctionData(NAME_FUNC_AddValue, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Double }, (target, args, count, buf) => (target as AttributeGradeValue).addValue(args.value * count, true)) },
            { NAME_FUNC_AddValueBuf, new FunctionData(NAME_FUNC_AddValueBuf, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Double }, (target, args, count, buf) => (target as AttributeGradeValue).addDynamicValue(args.value * count, buf)) },
            { NAME_FUNC_SetValue, new FunctionData(NAME_FUNC_SetValue, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Double }, (target, args, count, buf) => (target as AttributeGradeValue).setValue(args.value)) },
            { NAME_FUNC_RandomSetValue, new FunctionData(NAME_FUNC_RandomSetValue, ValueArgs.Type.ValueArray, new List<ArgsInputType>()
                { ArgsInputType.DoubleRange }, (target, args, count, buf) => (target as AttributeValue).setRandomValue((int)args.valueList[0], (int)args.valueList[1])) },
            { NAME_FUNC_AddValueRatio, new FunctionData(NAME_FUNC_AddValueRatio, ValueArgs.Type.Value, new List<ArgsInputType>()
                { ArgsInputType.Ratio }, (target, args, count, buf) => (target as AttributeGradeValue).addRatio(args.value * count, buf)) },
            { NAME_FUNC_AddGradeRange, new FunctionData(NAME_FUNC_AddGradeRange, ValueArgs.Type.IndexValue, new List<ArgsInputType>()
                { ArgsInputType.UInt, ArgsInputType.Double }, (target, args, count, buf) => (target as AttributeGradeValue).addRange(args.index, args.value * count)) },
            { NAME_FUNC_AddGradeRangeBuf, new FunctionData(NAME_FUNC_AddGradeRangeBuf, ValueArgs.Type.IndexValue, new List<ArgsInputType>()
                { ArgsInputType.UInt, ArgsInputType.Double }, (target, args, count, buf) => (target as AttributeGradeValue).addDynamicRange(args.index, args.value * count, buf)) },
        };
    }

    /// <summary>
    /// After _onValueUpdated this holds the 1-based index of the segment containing the value;
    /// _onReset puts it at 0.
    /// </summary>
    protected VariateObject _grade = new VariateObject("Grade", 0);                     //当前级别
    /// <summary>
    /// Number of segments, set to boundary count minus one by reset and setRange, and read back
    /// from the save on load.
    /// </summary>
    protected VariateObject _maxGrade = new VariateObject("MaxGrade", 0);               //最大级别
    protected VariateObject _gradeValue = new VariateObject("GradeValue", 0);           //级别值
    protected VariateObject _gradeRange = new VariateObject("GradeRange", 0);           //级别区间
    /// <summary>
    /// The static, dynamic and effective lists are kept the same length; each effective entry is
    /// static plus dynamic, except where setRange or addDynamicRange clamps it between its
    /// neighbours.
    /// </summary>
    private List<double> _gradeList = new List<double>();                               //考虑修正后的级别区间列表
    /// <summary>
    /// Filled from config or, if still empty at reset, with min and max; _onReset copies it into
    /// the static list.
    /// </summary>
    private List<double> _initGradeList = new List<double>();                           //初始化时的级别区间列表
    private List<double> _staticGradeList = new List<double>();                         //静态修筑后的级别区间列表
    private List<double> _dynamicGradeList = new List<double>();                        //动态修正后的级别区间列表
 
    /// <summary>
    /// Both dictionaries are static, so every instance exposes the same condition and function
    /// entries.
    /// </summary>
    public override Dictionary<string, FunctionData> functionDict
    {
        get
        {
            return _funcDictEx;
        }
    }
    public override Dictionary<string, ConditionData> conditionDict
    {
        get
        {
            return _condDictEx;
        }
    }
    public double maxGrade
    {
        get
        {
            return _maxGrade.value;
        }
    }
    public double grade
    {
        get
        {
            return _grade.value;
        }
    }
    public double valueInGrade
    {
        get
        {
            return _gradeValue.value;
        }
    }
    public double rangeInGrade
    {
        get
        {
            return _gradeRange.value;
        }
    }
    /// <summary>
    /// Fraction of the way through the current segment, e.g. offset 5 in a segment 10 wide gives
    /// 0.5; as double division it yields infinity or NaN when the width is 0, and can pass 1 or
    /// drop below 0 when the value lies outside all boundaries.
    /// </summary>
    public double ratioInGrade
    {
        get
        {
            return _gradeValue.value / _gradeRange.value;
        }
    }
    public override string valueString 
    { 
        get
        {
            // Shows value and grade, then the boundaries from index 1 onward, so value 15, grade 2
            // and boundaries 0,10,20,30 give "15:2 (10,20,30)"; it needs at least two boundaries.
            string str = _cur.value + ":" + _grade.value + " (" + _gradeList[1];
            for(int i = 2; i < _gradeList.Count; i++)
                str += "," + _gradeList[i];
            str += ")";
            return str;
        } 
    }
    /// <summary>
    /// Receives the current value, the grade before the update and the grade after it.
    /// </summary>
    public delegate void onGradeChanged(double val, int oldGrade, int newGrade);  //属性修改的代理原型
    public event onGradeChanged onGradeChangedEvent;                               //属性修改的事件

    //所有派生类的相关属性重置（子类重载版本不需要调用父类函数）外部逻辑直接调用（如果是物品属性在使用前需要调用）
    protected override void _onReset()
    {
        // Without a GradeList line the single segment spans min to max.
        if (_initGradeList.Count == 0)
        {
            _initGradeList.Add(_min.value);
            _initGradeList.Add(_max.value);
        }
        // Grade 0 matches no segment index, so the next _onValueUpdated raises a grade change.
        _grade.value = 0;
        _staticGradeList.Clear();
        _staticGradeList.AddRange(_initGradeList.ToArray());
        // Zeroes the dynamic parts and copies static into effective, which must happen before the
        // limits are read from the effective list.
        resetAllDynamicRange();
        // Unlocked limits follow the first and last boundaries; a locked max above the last
        // boundary becomes one more boundary in all three lists, so boundaries 0,10 with locked
        // max 50 become 0,10,50 and two segments.
        if (!_lockValueMin) _min.value = _gradeList[0];
        if (!_lockValueMax)
            _max.value = _gradeList[_gradeList.Count - 1];
        else if (_gradeList[_gradeList.Count - 1] < _max.value)
        {
            _staticGradeList.Add(_max.value);
            _gradeList.Add(_max.value);
            _dynamicGradeList.Add(0);
        }
        _maxGrade.value = _gradeList.Count - 1;
        _gradeValue.value = 0;
        // Set to the first upper boundary, which equals the first segment's width only when
        // boundary 0 is 0; _onValueUpdated replaces it with the real width.
        _gradeRange.value = _gradeList[1];
    }

    //收到数值配置数据，所有派生类的相关属性
    protected override bool _onLoadConfigData(string str)
    {
        // Lines are matched by substring in this order, so a line containing the max name is taken
        // as the max even if it also mentions another key; the text between the first and second
        // '=' is parsed, and a malformed number throws from double.Parse.
        if (str.Contains(_max.name) && str.Contains("="))
        {
            string[] strList = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (strList.Length >= 2)
            {
                _max.value = double.Parse(strList[1]);
                // Locking stops later boundary changes from overriding this configured limit.
                _lockValueMax = true;
            }
        }
        else if (str.Contains(_min.name) && str.Contains("="))
        {
            string[] strList = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (strList.Length >= 2)
            {
                _min.value = double.Parse(strList[1]);
                _lockValueMin = true;
            }
        }
        else if (str.Contains("Dot") && str.Contains("="))
        {
            string[] strList = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (strList.Length >= 2)
                _dot = int.Parse(strList[1]);
        }
        else if (str.Contains("GradeList") && str.Contains("="))
        {
            string[] strList = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (strList.Length >= 2)
            {
                string[] list = strList[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // The current min becomes boundary 0, so a Min line only affects it if loaded
                // earlier; e.g. min 0 and "GradeList=10,20" give 0,10,20.
                _initGradeList.Add(_min.value);
                foreach (string s in list)
                    _initGradeList.Add(double.Parse(s));
                // A list of only commas leaves just the min, so max is added to keep one segment.
                if (_initGradeList.Count == 1)
                    _initGradeList.Add(_max.value);
                // Rebuilds static, dynamic and effective lists from the new initial list right
                // away.
                _onReset();
            }
        }
        // Reports success for every line, including lines that match no key.
        return true;
    }
    
    //逻辑动态注册，子类重载要注意父类函数调用
    protected override bool _onInit(LogicManager lm)
    {
        // && stops at the first failed registration, so later variates stay unregistered and false
        // is returned.
        return base._onInit(lm)
            && lm.registerLogicVariate(this, _grade)
            && lm.registerLogicVariate(this, _maxGrade)
            && lm.registerLogicVariate(this, _gradeValue)
            && lm.registerLogicVariate(this, _gradeRange);
    }

    //存档保存，所有派生类的相关属性（父类不需要调用）
    protected override void _onXmlSave(XmlTextWriter xWriter)
    {
        // maxGrade is written first so loading knows how many grade elements to read.
        xWriter.WriteAttributeString("maxGrade", _maxGrade.value.ToString());
        for (int i = 0; i < _staticGradeList.Count; i++)
        {
            // One element per boundary holding its static, dynamic and effective values; the lock
            // flags are repeated in every element.
            xWriter.WriteStartElement("grade");
            xWriter.WriteAttributeString("static", _staticGradeList[i].ToString());
            xWriter.WriteAttributeString("dynamic", _dynamicGradeList[i].ToString());
            xWriter.WriteAttributeString("current", _gradeList[i].ToString());
            xWriter.WriteAttributeString("lockMax", _lockValueMax.ToString());
            xWriter.WriteAttributeString("lockMin", _lockValueMin.ToString());
            xWriter.WriteEndElement();
        }
    }

    //存档读取，所有派生类的相关属性（父类不需要调用）
    protected override void _onXmlLoad(XmlReader xReader)
    {
        // Reads maxGrade + 1 elements, one per boundary, matching what _onXmlSave wrote.
        _maxGrade.value = double.Parse(xReader.GetAttribute("maxGrade"));
        _staticGradeList.Clear();
        _dynamicGradeList.Clear();
        _gradeList.Clear();
        //记录静态修正后的级别
        for (int i = 0; i < (int)_maxGrade.value + 1; i++)
        {
            // Advances to the next element node, skipping text and end tags; if the reader runs
            // out, the loop stops and attributes are read from the current node.
            do
            {
                if (!xReader.Read())
                    break;
            } while (xReader.NodeType != XmlNodeType.Element);
            _staticGradeList.Add(double.Parse(xReader.GetAttribute("static")));
            _dynamicGradeList.Add(double.Parse(xReader.GetAttribute("dynamic")));
            _gradeList.Add(double.Parse(xReader.GetAttribute("current")));
            // The flags are read from each element, so the last one read decides.
            _lockValueMax = bool.Parse(xReader.GetAttribute("lockMax"));
            _lockValueMin = bool.Parse(xReader.GetAttribute("lockMin"));
        }
        // Only unlocked limits are restored from the boundaries; grade, offset and width are not
        // recomputed here.
        if (!_lockValueMin) _min.value = _gradeList[0];
        if (!_lockValueMax) _max.value = _gradeList[_gradeList.Count - 1];
    }

    //修改级别 函数 与  相关属性值的函数（所有派生类都定义版本不同的､但是都要主动调用）
    protected override void _onValueUpdated()
    {
        // Scans for the first boundary above the value, falling back to the last segment; with
        // boundaries 0,10,20,30 and value 15 it stops at i=2, giving width 10, offset 5 and grade
        // 2.
        for (int i = 1; i < _gradeList.Count; i++)
        {
            double v1 = _gradeList[i];
            // A value at or past the last boundary stays in the last segment with an offset beyond
            // its width, and one below boundary 0 lands in segment 1 with a negative offset.
            if (_cur.value < v1 || i == _gradeList.Count - 1)
            {
                double v0 = _gradeList[i - 1];
                //这里 级别区间 就是 v0 ~ v1 区域，而级别值 就是这个区域中 当前的修正量减去区域的起始位置
                _gradeRange.value = v1 - v0;
                _gradeValue.value = _cur.value - v0;
                int grade = (int)_grade.value;
                // The event fires only when the segment index changes, after the new grade is
                // stored.
                if (i != grade)					//如果真实级别区间与 grade 级别不符合的时候
                {
                    _grade.value = i;
                    if (onGradeChangedEvent != null)
                        onGradeChangedEvent(_cur.value, grade, i);				//发生级别改变事件
                }
                break;
            }
        }
    }

    /// <summary>
    /// Returns the effective boundary point at that index, not a segment width; index 0 is the
    /// lower limit.
    /// </summary>
    public double getGradeRange(int grade)
    {
        return _gradeList[grade];
    }
    /// <summary>
    /// Returns 0 when no array is bound; -1 uses the current grade as the index into the array.
    /// </summary>
    public double getCoeff(int grade = -1)
    {
        if (_coeff == null)
            return 0;
        if (grade == -1)
            return _coeff.getValue((int)_grade.value).value;
        else
            return _coeff.getValue(grade).value;
    }
    public void bindCoeff(AttributeValueArray array)
    {
        // The array's value must equal the number of segments, otherwise binding throws and the
        // previous array stays bound.
        if (_gradeList.Count - 1 != array.value)
            throw new Exception("级别量与系数量不等!");
        _coeff = array;
    }

    /// <summary>
    /// Replaces all boundaries with the given points and clears the dynamic parts, then applies the
    /// same min/max and locked-max rules as _onReset; unlike _onReset it keeps the current grade
    /// and recomputes it, so the event fires only on a real change.
    /// </summary>
    public void setRange(double[] rangeList)    //设置级别区间列表
    {
        _staticGradeList.Clear();
        _staticGradeList.AddRange(rangeList);
        _dynamicGradeList.Clear();
        _dynamicGradeList.AddRange(new double[rangeList.Length]);
        _gradeList.Clear();
        _gradeList.AddRange(rangeList);
        if (!_lockValueMin) _min.value = _gradeList[0];
        if (!_lockValueMax)
            _max.value = _gradeList[_gradeList.Count - 1];
        else if (_gradeList[_gradeList.Count - 1] < _max.value)
        {
            _staticGradeList.Add(_max.value);
            _gradeList.Add(_max.value);
            _dynamicGradeList.Add(0);
        }
        _maxGrade.value = _gradeList.Count - 1;
        _onValueUpdated();
    }
    public void setRange(int idx, double range)   //设置指定级别点
    {
        // Static is stored first and the effective point recomputed from it before any clamping.
        _staticGradeList[idx] = range;      //修改静态值
        _gradeList[idx] = _staticGradeList[idx] + _dynamicGradeList[idx];       //重新计算总修正值
        // End points update the unlocked limit but are not clamped against their neighbour.
        if (idx == 0)   //最小值
        {   //修正属性最小值限制的实际值
            if (!_lockValueMin)
                _min.value = _gradeList[idx];
        }
        else if (idx == _staticGradeList.Count - 1) //最大值
        {   //修正属性最大值限制的实际值
            if (!_lockValueMax)
                _max.value = _gradeList[idx];
        }
        else
        {   //修改其它级别点
            // Interior points clamp the static and effective values separately against their own
            // neighbours; e.g. static and effective 0,10,20 with no dynamic part and setRange(1,
            // 25) leave both at 0,20,20.
            int pre = idx - 1;
            int next = idx + 1;
            if (range < _staticGradeList[pre])      //如果设置的新级别范围比上一个静态级别的值还要小
                _staticGradeList[idx] = _staticGradeList[pre];      //强行到达上一个静态级别的值
            else if (range > _staticGradeList[next])    //如果设置的新级别范围比下一个静态级别的值还要大
                _staticGradeList[idx] = _staticGradeList[next];     //强行到达下一个静态级别的值
            if (_gradeList[idx] < _gradeList[pre])      //如果和并计算的总修正值比上一个修正值还要小
                _gradeList[idx] = _gradeList[pre];      //强行到达上一个修正值的值
            else if (_gradeList[idx] > _gradeList[next])    //如果比下一个修正值还要大
                _gradeList[idx] = _gradeList[next];     //强行到达下一个修正值的值
        }
        _onValueUpdated();
    }
    /// <summary>
    /// Shifts the static part from its stored value, ignoring the dynamic part, so the clamping in
    /// setRange also applies here.
    /// </summary>
    public bool addRange(int idx, double add)
    {
        setRange(idx, _staticGradeList[idx] + add);               //修改静态级别点的值
        return true;
    }
    //buf 为动态增加的缓存，buf为null 表示不记录撤销操作
    public bool addDynamicRange(int idx, double add, FunctionEntry buf)
    {
        // The dynamic part itself is never clamped; only the effective point is held between its
        // effective neighbours, so undoing restores the prior dynamic sum exactly.
        _dynamicGradeList[idx] += add;                      //修改动态级别点的值
        _gradeList[idx] = _staticGradeList[idx] + _dynamicGradeList[idx];       //重新计算总修正值
        if (idx == 0)   //最小值
        {   //修正属性最小值限制的实际值
            if (!_lockValueMin)
                _min.value = _gradeList[idx];
        }
        else if (idx == _staticGradeList.Count - 1) //最大值
        {   //修正属性最大值限制的实际值
            if (!_lockValueMax)
                _max.value = _gradeList[idx];
        }
        else
        {   //修改其它级别点
            int pre = idx - 1;
            int next = idx + 1;
            if (_gradeList[idx] < _gradeList[pre])      //如果比上一个级别点的值还要小
                _gradeList[idx] = _gradeList[pre];      //强行到达上一个级别点的值
            else if (_gradeList[idx] > _gradeList[next])    //如果比下一个级别点的值还要大
                _gradeList[idx] = _gradeList[next];     //强行到达下一个级别点的值
        }
        _onValueUpdated();
        // The undo entry calls this same function with the negated amount at the same index, so
        // adding 5 at index 2 records -5 at index 2.
        if (buf != null)        //参数中提供了缓存
        {
            ValueArgs vArgs = new ValueArgs();
            vArgs.index = idx;
            vArgs.value = -add;
            buf.set(createIndexNode(), _funcDictEx[NAME_FUNC_AddGradeRangeBuf], vArgs, string.Empty, false);
        }
        return true;
    }
    /// <summary>
    /// Leaves the limits and grade untouched; callers update those themselves, as _onReset does for
    /// the limits right after this call.
    /// </summary>
    public void resetAllDynamicRange()
    {
        _dynamicGradeList.Clear();
        _dynamicGradeList.AddRange(new double[_staticGradeList.Count]);            //动态增加修正量的链表清空
        _gradeList.Clear();
        _gradeList.AddRange(_staticGradeList.ToArray());  //修正后的级别区间链表全部清出，并赋值为静态的链表
    }
}
