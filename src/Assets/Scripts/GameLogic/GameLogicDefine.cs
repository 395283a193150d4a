/*
 * Turns argument strings into typed values, keeps logic objects in a name-keyed tree, and binds a
 * named condition or function to a target node with parsed arguments. ConditionEntry and
 * FunctionEntry look up their ConditionData or FunctionData in the target object's own
 * dictionaries. When loadEx is set they first try an alias table held by LogicManager, which maps
 * an alias name to a real method and rewrites its arguments. If the target's object is null at
 * construction, lookup is put off and retried on every check or operate call. ConditionSet
 * combines entries with AND or OR. Entries and sets are written to a binary stream as path, name,
 * argument and extend strings, and reading rebuilds entries through LogicManager rather than
 * restoring fields directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.IO;
using UnityEngine;

namespace GameLogic
{
    /// <summary>
    /// One parsed argument set. The Type used to build it decides which fields are filled; the
    /// others keep their defaults (0, null, false).
    /// </summary>
    public class ValueArgs
    {
        public int index;
        public double value;
        public string str;
        public bool boolean;
        public List<double> valueList;

        /// <summary>
        /// Filled instead of value when a numeric slot does not parse as a number.
        /// FunctionEntry.operate evaluates it into value before every call, so value then holds the
        /// latest result.
        /// </summary>
        public string expression;//计算表达式 

        /// <summary>
        /// Names the comma-separated layout the text must have; for example IndexStringValue
        /// expects "index,text,number". Null has no builder.
        /// </summary>
        public enum Type
        {
            Null = 0,
            Value,
            ValueArray,
            String,
            Bool,

            Index,
            IndexString,
            IndexValue,
            IndexValueArray,
            IndexStringValue,
            StringValue,
        }



        /// <summary>
        /// Dispatches on the layout. Null, or any value not listed, returns null. The multi-part
        /// builders also return null when the part count is wrong, so callers can get a null result
        /// from either path.
        /// </summary>
        public static ValueArgs buildArgs(string str, Type type)
        {
            switch (type)
            {
                case Type.Value:
                    return buildValueArgs(str);
                case Type.ValueArray:
                    return buildValueArrayArgs(str);
                case Type.String:
                    return buildStringArgs(str);
                case Type.Bool:
                    return buildBoolArgs(str);
                case Type.Index:
                    return buildIndexArgs(str);
                case Type.IndexValue:
                    return buildIndexValueArgs(str);
                case Type.IndexValueArray:
                    return buildIndexValueArrayArgs(str);
                case Type.IndexString:
                    return buildIndexStringArgs(str);
                case Type.IndexStringValue:
                    return buildIndexStringValueArgs(str);
                case Type.StringValue:
                    return buildStringValueArgs(str);
                default:
                    return null;
            }
        }

        public static ValueArgs buildValueArgs(string str)
        {
            ValueArgs rtn = new ValueArgs();
            double val;
            // Accepts invariant-culture floats with exponents and thousands separators, so
            // "1,500.5" gives 1500.5. Other text, such as "a+2", is kept verbatim in expression
            // and value stays 0. A null string fails TryParse, which leaves both value and
            // expression at their defaults.
            if (!double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))  //解析失败，是表达式
                rtn.expression = str;
            else
                rtn.value = val;

            return rtn;
        }

        public static ValueArgs buildValueArrayArgs(string str)
        {
            ValueArgs rtn = new ValueArgs();
            rtn.valueList = new List<double>();
            // Empty segments are dropped, so "1,,2" gives [1,2]. Unlike the single-value slots
            // there is no expression fallback: a non-numeric segment makes double.Parse throw.
            string[] strs = str.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
            foreach (string st in strs)
            {
                rtn.valueList.Add(double.Parse(st, CultureInfo.InvariantCulture));
            }
            return rtn;
        }

        public static ValueArgs buildStringArgs(string str)
        {
            ValueArgs rtn = new ValueArgs();
            rtn.str = str;
            return rtn;
        }

        public static ValueArgs buildBoolArgs(string str)
        {
            ValueArgs rtn = new ValueArgs();
            // Only the exact lowercase words match. Any other text must be an integer, where 0
            // means false and anything else true, so "2" gives true. "True" reaches int.Parse and
            // throws.
            if (str == "true")
                rtn.boolean = true;
            else if (str == "false")
                rtn.boolean = false;
            else
                rtn.boolean = (int.Parse(str) == 0) ? false : true;
            return rtn;
        }

        public static ValueArgs buildIndexArgs(string str)
        {
            ValueArgs rtn = new ValueArgs();
            // Text that is not an integer throws instead of returning null.
            rtn.index = int.Parse(str);
            return rtn;
        }

        public static ValueArgs buildIndexStringArgs(string str)
        {
            ValueArgs rtn = new ValueArgs();
            string[] strs = str.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
            // Needs exactly two non-empty parts: "3,hp" gives index 3 and str "hp". A text part
            // that contains a comma changes the count, and the method returns null.
            if (strs.Length == 2)
            {
                rtn.index = int.Parse(strs[0]);
                rtn.str = strs[1];
                return rtn;
            }
            return null;
        }

        public static ValueArgs buildIndexValueArrayArgs(string str)
        {
            ValueArgs rtn = new ValueArgs();
            string[] strs = str.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
            // Empty entries are removed, so only input with no non-empty part (such as "" or ",")
            // fails here. "5" gives index 5 and an empty list; "5,1,2" gives index 5 and [1,2].
            if (strs.Length >= 1)
            {
                rtn.index = int.Parse(strs[0]);
                rtn.valueList = new List<double>();
                for (int i = 1; i < strs.Length; i++)
                {
                    rtn.valueList.Add(double.Parse(strs[i], CultureInfo.InvariantCulture));
                }
                return rtn;
            }
            return null;
        }

        public static ValueArgs buildIndexValueArgs(string str)
        {
            ValueArgs rtn = new ValueArgs();
            string[] strs = str.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
            if (strs.Length == 2)
            {
                double val;
                rtn.index = int.Parse(strs[0]);
                // The number part has already been split on commas, so AllowThousands has no
                // effect here. A non-number such as "x*2" is stored as expression.
                if (!double.TryParse(strs[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))  //解析失败，是表达式
                    rtn.expression = strs[1];
                else
                    rtn.value = val;
                
                return rtn;
            }
            return null;
        }

        public static ValueArgs buildIndexStringValueArgs(string str)
        {
            ValueArgs rtn = new ValueArgs();
            string[] strs = str.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
            // "2,name,10" gives index 2, str "name" and value 10. With the expression fallback,
            // "2,name,x+1" keeps "x+1" in expression.
            if (strs.Length == 3)
            {
                rtn.index = int.Parse(strs[0]);
                rtn.str = strs[1];
                double val;
                if (!double.TryParse(strs[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))  //解析失败，是表达式
                    rtn.expression = strs[2];
                else
                    rtn.value = val;
                return rtn;
            }
            return null;
        }

        public static ValueArgs buildStringValueArgs(string str)
        {
            ValueArgs rtn = new ValueArgs();
            string[] strs = str.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
            if (strs.Length == 2)
            {
                rtn.str = strs[0];
                // This value slot has no expression fallback, so a non-number throws.
                rtn.value = double.Parse(strs[1], CultureInfo.InvariantCulture);
                return rtn;
            }
            return null;
        }
    }


    /// <summary>
    /// Tree node keyed by name with an optional payload. Children are stored in a dictionary by
    /// name, so sibling names must be unique. paths caches the root-to-node name list and changes
    /// only when rebuildPaths runs.
    /// </summary>
    public class IndexNode<T> where T:class
    {
        private string _name;
        private T _obj;

        private IndexNode<T> _parent;
        private Dictionary<string, IndexNode<T>> _children = new Dictionary<string, IndexNode<T>>();
        private List<string> _paths = new List<string>();
        /// <summary>
        /// Nothing in this class reads the flag except its getter; the setter pushes a new value
        /// down the subtree.
        /// </summary>
        private bool _constantPath = true;//路径是否固定

        public IndexNode(string name,T lo = null)
        {
            _obj = lo;
            _name = name;
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public T obj
        {
            get { return _obj; }
            set { _obj = value; }
        }

        public IndexNode<T> parent
        {
            get { return _parent; }
        }

        public Dictionary<string,IndexNode<T>> children
        {
            get { return _children; }
        }

        public List<string> paths
        {
            get { return _paths; }
        }

        public bool constantPath
        {
            get { return _constantPath; }
            set { 
                // The new value reaches every descendant that exists at this moment. Nodes
                // attached later keep their own value, which defaults to true.
                _constantPath = value;
                if (_children.Count > 0)
                {
                    foreach (IndexNode<T> child in _children.Values)
                        child.constantPath = value;
                }
            }
        }

        /// <summary>
        /// Detaches from the old parent by the node's current name, then registers under the new
        /// one; a null parent only detaches. Keep name unchanged while the node is attached,
        /// because removal looks it up by name. Dictionary.Add throws if the new parent already has
        /// a child with this name.
        /// </summary>
        public void setParent(IndexNode<T> parent)
        {
            if (_parent != null)
                _parent._children.Remove(_name);
            
            _parent = parent;

            if (_parent != null)
                _parent._children.Add(_name,this);
        }

        /// <summary>
        /// Each node's list is its parent's list followed by its own name, and the node's own list
        /// is then passed down. Root "A" with child "B" ends with A=["A"] and B=["A","B"]. Call it
        /// on the root after changing the tree, or cached paths stay stale.
        /// </summary>
        public void rebuildPaths(List<string> parentPaths = null)
        {
            _paths.Clear(); 
            _paths.Add(_name);
            if (parentPaths != null)            
                _paths.InsertRange(0, parentPaths);

            foreach (IndexNode<T> child in _children.Values)
                child.rebuildPaths(_paths);
        }

        /// <summary>
        /// Walks down one child level per name and does not include this node's own name. An empty
        /// list returns this node, and any missing step returns null.
        /// </summary>
        public IndexNode<T> find(List<string> paths)
        {
            IndexNode<T> node = this;
            foreach (string st in paths)
            {
                if (!node._children.TryGetValue(st, out node))                
                    return null;            
            }
            return node;
        }

        /// <summary>
        /// Depth-first, one nested Node element per node. The caller owns the writer and any
        /// enclosing document or root element.
        /// </summary>
        public void xml_save(XmlTextWriter xWriter)
        {
            xWriter.WriteStartElement("Node");   
            xWriter.WriteAttributeString("name", _name);
            // Uses the payload's runtime class name rather than T, and an empty string when there
            // is no payload.
            xWriter.WriteAttributeString("type", (obj == null) ? string.Empty : obj.GetType().Name);
            int num = _children.Count;
            xWriter.WriteAttributeString("childNum",num.ToString());
            foreach (IndexNode<T> child in _children.Values)
                child.xml_save(xWriter);            

            xWriter.WriteEndElement();
        }
    }


    /// <summary>
    /// Base description shared by conditions and functions. Fields are protected and set only by
    /// subclass constructors; outside code can only read them through the getters.
    /// </summary>
    public class MethodData
    {
        protected string _name;
        protected string _desc;
        protected bool _showDesc = false;  //是否在获取逻辑描述时显示方法描述

        protected ValueArgs.Type _argsType;//参数类型
        /// <summary>
        /// Subclass constructors replace this empty list with the caller's list, so that list is
        /// shared rather than copied.
        /// </summary>
        protected List<ArgsInputType> _argsInputTypes = new List<ArgsInputType>();//输入类型标注

        public MethodData() { }
        
        public string name
        {
            get { return _name; }
        }

        public string desc
        {
            get { return _desc; }
        }

        public bool showDesc
        {
            get { return _showDesc; }
        }

        public List<ArgsInputType> argsInputTypes
        {
            get { return _argsInputTypes; }
        }

        public ValueArgs.Type argsType
        {
            get { return _argsType; }
        }
    }




    /// <summary>
    /// 方法数据
    /// </summary>
    public class FunctionData:MethodData
    {
        /// <summary>
        /// Called by FunctionEntry.operate with the target object, the parsed arguments, a repeat
        /// count (default 1) and an optional second FunctionEntry passed through unchanged. The
        /// bool is returned to operate's caller as is.
        /// </summary>
        public delegate bool Function(ILogicObject target, ValueArgs args, int count, FunctionEntry buf);
        public Function operate;

        /// <summary>
        /// An empty desc makes entries later build their text from the target's titleName and this
        /// name.
        /// </summary>
        public FunctionData(string name, ValueArgs.Type argsType, List<ArgsInputType> argsInputTypes, Function func, string desc = "",bool showDesc = false)
        {
            _name = name;
            _desc = desc;
  
            _argsType = argsType;
            _argsInputTypes = argsInputTypes;
           
            operate = func;
            _showDesc = showDesc;
        }

    }

    /// <summary>
    /// 条件数据
    /// </summary>
    public class ConditionData : MethodData
    {
        /// <summary>
        /// Given the target object and parsed arguments, returns whether the condition holds.
        /// </summary>
        public delegate bool Condition(ILogicObject target, ValueArgs args);
        public Condition check;

        public ConditionData(string name, ValueArgs.Type argsType, List<ArgsInputType> argsInputTypes, Condition met, string desc = "",bool showDesc = false)
        {
            _name = name;
            _desc = desc;

            _argsType = argsType;
            _argsInputTypes = argsInputTypes;

            check = met;
            _showDesc = showDesc;
        }
    }

    /// <summary>
    /// Ties a named condition to a node in the logic-object tree. The ConditionData and ValueArgs
    /// are resolved from the node's object, either directly or through a LogicManager alias.
    /// </summary>
    public class ConditionEntry
    {
        public ConditionData _condData;
        public IndexNode<ILogicObject> _target; 
        /// <summary>
        /// Write saves this list as the target's location. None of this class's constructors fill
        /// it.
        /// </summary>
        public List<string> paths = new List<string>(); //列表内一定是字符串，方便调用
        public ValueArgs _args;
        
        public string desc; //条件描述 (参与读取)
        public string argsStr; 
        public string condName;
        /// <summary>
        /// Written by Write and read back by Read, but Read throws the read value away.
        /// </summary>
        public string extend = string.Empty;
        public bool showDesc = false;
        /// <summary>
        /// Set when the target's object is null at construction and never cleared, so from then on
        /// every check re-runs the lookup.
        /// </summary>
        public bool dynamic = false;//数据是否动态计算，不被保存
        public bool loadEx = false;//条件是否加载扩展


        public ConditionEntry() { }

        /// <summary>
        /// Requires a non-null target node. If its object already exists, the binding is resolved
        /// here; otherwise it is put off until check.
        /// </summary>
        public ConditionEntry(bool loadEx, IndexNode<ILogicObject> target, string condName, string args = null)
        {
            _target = target;
            this.condName = condName;
            argsStr = args;
            this.loadEx = loadEx;
            if (_target.obj == null)
                this.dynamic = true;
            else
                buildDynamicDatas(this.loadEx);
        }

        /// <summary>
        /// Skips the alias table and uses already parsed arguments. A condName missing from
        /// conditionDict throws KeyNotFoundException. argsStr stays null and desc is the raw
        /// definition text.
        /// </summary>
        public ConditionEntry(IndexNode<ILogicObject> target, string condName, ValueArgs args = null)
        {
            this.condName = condName;
            var cd = target.obj.conditionDict[condName];
            set(target, cd, args, cd.desc, cd.showDesc);
        }

        public IndexNode<ILogicObject> target { get { return _target; } }
        public ConditionData condData { get { return _condData; } }
        public List<string> path { get { return paths; } }
        public ValueArgs args { get { return _args; } }

        /// <summary>
        /// Tries an alias from LogicManager first, then the target's own condition by name. Returns
        /// false only while the object is still missing. A matching alias whose methodName is
        /// absent logs an error, leaves the earlier binding as it was, and still counts as handled,
        /// so there is no fallback to a direct name.
        /// </summary>
        public bool buildDynamicDatas(bool loadEx)
        {
            if (dynamic == true && _target.obj == null)
                return false;//条件成功时，创建对应方法

            LobjMethodExtend lobjMEx;
            bool isSucc = false;
            // Aliases are looked up under the target node's name, and only when loadEx is set.
            if (loadEx && LogicManager.instance.lobjMethodExDict.TryGetValue(_target.name, out lobjMEx))
            {
                foreach (MethodInfoEx info in lobjMEx.condMethodExList)
                {
                    if (condName == info.name)
                    {
                        isSucc = true;
                        // An empty alias desc falls back to the object's titleName plus the alias
                        // name.
                        string desc = (info.desc == string.Empty)? _target.obj.titleName+info.name : info.desc;
                        desc = LogicManager.buildMethodDesc(LogicManager.buildArgsFormats(info.argsFomt), argsStr, desc);
                        ConditionData cd;
                        //保留扩展名与扩展参数，再次解析(动态条件、保存后读取)时仍按扩展转换
                        if (_target.obj.conditionDict.TryGetValue(info.methodName, out cd))
                            set(_target, cd, ValueArgs.buildArgs(info.getValue(argsStr), cd.argsType), desc, info.showDesc);
                        else
                        {
                            Debug.LogError("方法名错误! MethdodEx:" + _target.name + "/" + info.name + "/" + info.methodName);
                        }
                        break;
                    }
                }
            }

            // With no matching alias, the name must be one of the target's own conditions;
            // otherwise an exception stops the load.
            if (!isSucc)
            {
                if (!_target.obj.conditionDict.ContainsKey(condName))
                {
                    throw new Exception("LobjMethodEx 文件数据不匹配! :" + _target.name + "/" + condName);
                }
                ConditionData cd = _target.obj.conditionDict[condName];
       
                // An empty definition desc gives titleName plus name, so titleName "Player" and
                // name "hp" make "Playerhp".
                string desc = (cd.desc == string.Empty) ? _target.obj.titleName + cd.name : cd.desc;
                desc = LogicManager.buildMethodDesc(cd.argsInputTypes, argsStr, desc);
                set(target, cd, argsStr, desc, cd.showDesc);
            }
            return true;
        }

        /// <summary>
        /// Parses the text by cd.argsType and keeps the raw text for saving. A wrong part count
        /// leaves _args null, and check passes that null to the delegate.
        /// </summary>
        public void set(IndexNode<ILogicObject> target, ConditionData cd, string args = null, string desc = "", bool showDesc = false)
        {
            _target = target;
            _condData = cd;
            argsStr = args;
            _args = ValueArgs.buildArgs(args, cd.argsType);
            this.showDesc = showDesc;
            this.desc = desc;
        }

        /// <summary>
        /// Leaves argsStr unchanged, so whatever raw text it held before is what Write saves.
        /// </summary>
        public void set(IndexNode<ILogicObject> target, ConditionData cd, ValueArgs args = null, string desc = "", bool showDesc = false)
        {
            _target = target;
            _condData = cd;
            _args = args;
            this.desc = desc;
            this.showDesc = showDesc;
        }

        /// <summary>
        /// Re-runs the lookup on each call while dynamic. Returns false if no target or definition
        /// is bound yet.
        /// </summary>
        public bool check()
        {
            if (dynamic)
                buildDynamicDatas(loadEx);

            if (_target == null || _condData == null)
                return false;
            return _condData.check(_target.obj, _args);
        }


        /// <summary>
        /// Reads the same order Write uses. extend is read only to move the stream forward. The
        /// entry is rebuilt by LogicManager from path, name and arguments.
        /// </summary>
        public static ConditionEntry Read(BinaryReader br)
        {
            int pathCount = br.ReadInt32();
            List<string> paths = new List<string>();
            for (int i = 0; i < pathCount; i++)
                paths.Add(br.ReadString());

            string condName = br.ReadString();

            string args = br.ReadString();
            string extend = br.ReadString();
            return LogicManager.buildConditionEntry(paths, condName, args);
        }

        /// <summary>
        /// Layout is an Int32 path count, each path string, condName, argsStr, then extend.
        /// BinaryWriter.Write(string) throws on null, so condName and argsStr must be set; the
        /// ValueArgs constructor leaves argsStr null.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(path.Count);
            foreach (string name in path)
            {
                bw.Write(name);
            }

            bw.Write(condName);
            bw.Write(argsStr);
            bw.Write(extend);
        }
    }

    /// <summary>
    /// 方法节点
    /// </summary>
    public class FunctionEntry
    {
        private ValueArgs _args;
        private FunctionData _funcData;
        private IndexNode<ILogicObject> _target;
        /// <summary>
        /// Has no initializer, unlike ConditionEntry.paths, and Write reads paths.Count, so it must
        /// be assigned before saving.
        /// </summary>
        public List<string> paths;
        public string argsStr;
        public string funcName;
        public string extend = string.Empty;
        public string desc = string.Empty;
        public bool showDesc = false;
        public bool dynamic = false;//数据是否动态计算，不被保存
        public bool loadEx = false;//条件是否加载扩展

        public FunctionEntry() { }

        public FunctionEntry(bool loadEx, IndexNode<ILogicObject> target, string funcName, string args = null)
        {
            _target = target;
            this.funcName = funcName;
            argsStr = args;
            this.loadEx = loadEx;

            if (_target.obj == null)
                this.dynamic = true;
            else
                buildDynamicDatas(this.loadEx);
        }

        /// <summary>
        /// Same as the ConditionEntry constructor with parsed arguments: a missing name throws and
        /// argsStr stays null.
        /// </summary>
        public FunctionEntry(IndexNode<ILogicObject> target, string funcName, ValueArgs args = null)
        {
            var fd = target.obj.functionDict[funcName];
            this.funcName = funcName;
            set(target, fd, args, fd.desc, fd.showDesc);
        }

        public IndexNode<ILogicObject> target { get { return _target; } }
        public FunctionData funcData { get { return _funcData; } }
        public List<string> path { get { return paths; } }
        public ValueArgs args { get { return _args; } }


        /// <summary>
        /// Same steps as ConditionEntry.buildDynamicDatas, over funcMethodExList and functionDict:
        /// alias first, then a direct name. A missing direct name throws.
        /// </summary>
        public bool buildDynamicDatas(bool loadEx)
        {
            if (dynamic == true && _target.obj == null)
                return false;//条件成功时，创建对应方法

            LobjMethodExtend lobjMEx;
            bool isSucc = false;
            if (loadEx && LogicManager.instance.lobjMethodExDict.TryGetValue(_target.name, out lobjMEx))
            {
                foreach (MethodInfoEx info in lobjMEx.funcMethodExList)
                {
                    if (funcName == info.name)
                    {
                        isSucc = true;
                        string desc = (info.desc == string.Empty) ? _target.obj.titleName + info.name : info.desc;
                        desc = LogicManager.buildMethodDesc(LogicManager.buildArgsFormats(info.argsFomt), argsStr, desc);
                        FunctionData fd;
                        //保留扩展名与扩展参数，再次解析(动态方法、保存后读取)时仍按扩展转换
                        if (_target.obj.functionDict.TryGetValue(info.methodName, out fd))
                            set(_target, fd, ValueArgs.buildArgs(info.getValue(argsStr), fd.argsType), desc, info.showDesc);
                        else
                        {
                            Debug.LogError("方法名错误! MethdodEx:" + _target.name + "/" + info.name + "/" + info.methodName);
                        }
                        break;
                    }
                }
            }
            if (!isSucc)
            {
                if (!_target.obj.functionDict.ContainsKey(funcName))
                {
                    throw new Exception("LobjMethodEx 文件数据不匹配! :" + _target.name + "/" + funcName);
                }
                FunctionData fd = _target.obj.functionDict[funcName];
                // An empty definition desc falls back to titleName followed by the function name.
                string desc = (fd.desc == string.Empty) ? _target.obj.titleName + fd.name : fd.desc;
                desc = LogicManager.buildMethodDesc(fd.argsInputTypes, argsStr, desc);
                set(_target, fd, argsStr, desc, fd.showDesc);
            }
            return true;
        }

        /// <summary>
        /// 参数初始化
        /// </summary>
        /// <param name="target"></param>
        /// <param name="fd"></param>
        /// <param name="args"></param>
        public void set(IndexNode<ILogicObject> target, FunctionData fd, string args = null, string desc = "",bool showDesc = false)
        {
            _target = target;
            _funcData = fd;
            argsStr = args;
            _args = ValueArgs.buildArgs(args, fd.argsType);
            this.desc = desc;
            this.showDesc = showDesc;
        }

        public void set(IndexNode<ILogicObject> target, FunctionData fd, ValueArgs args = null, string desc = "",bool showDesc = false)
        {
            _target = target;
            _funcData = fd;
            _args = args;
            this.desc = desc;
            this.showDesc = showDesc;
        }

        /// <summary>
        /// Order is resolve if dynamic, bail out if unbound, evaluate any expression, then call the
        /// delegate.
        /// </summary>
        public bool operate(int count = 1,FunctionEntry buf = null)
        {
            if (dynamic)
                buildDynamicDatas(loadEx);

            if (_target == null || _funcData == null)            
                return false;            
            
            if (_args != null)
            {
                // Runs on every call and overwrites value, so a stored expression is recomputed
                // each time instead of being cached.
                if (_args.expression != null)
                    _args.value = ExpressionCalculator.Calucate(_args.expression);
            }
         
            return _funcData.operate(_target.obj, _args, count,buf);
        }

        /// <summary>
        /// Same layout as ConditionEntry.Read; extend is discarded and the entry is rebuilt by
        /// LogicManager.buildFunctionEntry.
        /// </summary>
        public static FunctionEntry Read(BinaryReader br)
        {
            int pathCount = br.ReadInt32();
            List<string> paths = new List<string>();
            for (int i = 0; i < pathCount; i++)
                paths.Add(br.ReadString());

            string funcName = br.ReadString();

            string argsStr = br.ReadString();
            string extend = br.ReadString();
            return LogicManager.buildFunctionEntry(paths, funcName, argsStr);
        }

        /// <summary>
        /// Mirrors Read. paths, funcName and argsStr must all be non-null here.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(paths.Count);
            foreach (string name in paths)
            {
                bw.Write(name);
            }

            bw.Write(funcName);
            bw.Write(argsStr);
            bw.Write(extend);
        }
    }

    /// <summary>
    /// 条件组
    /// </summary>
    public class ConditionSet
    {
        private int _type;//条件组运算方式： 0 and 1 or
        /// <summary>
        /// Replaced by the constructor's list, which is shared with the caller rather than copied.
        /// </summary>
        private List<ConditionEntry> _cons = new List<ConditionEntry>();
        public string extend = string.Empty;

        public ConditionSet() { }

        public ConditionSet(List<ConditionEntry> cons, int type = 0)
        {
            _cons = cons;       
            _type = type;
        }

        public List<ConditionEntry> condList { get { return _cons; } }

        /// <summary>
        /// 检查条件是否满足
        /// </summary>
        public bool check()
        {
            if (_cons.Count == 0)
                return true; //没有条件时，默认条件成功

            // Both modes stop early: AND at the first failing entry, OR at the first passing one,
            // so later entries are not checked or resolved. Any type other than 0 or 1 counts as
            // satisfied.
            switch (_type)
            {
                case 0://and
                    {
                        foreach (ConditionEntry ce in _cons)
                        {
                            if (!ce.check())
                                return false;//条件都满足时，条件组才算满足
                        }
                        return true;
                    }
                case 1://or
                    {
                        foreach (ConditionEntry ce in _cons)
                        {
                            if (ce.check())
                                return true;//条件其中一条满足时，条件组算满足
                        }
                        return false;
                    }
                default:
                    return true;
            }
        }

        public string desc
        {
            // Always empty.
            get { return string.Empty; }
        }

        /// <summary>
        /// Adds to the current list rather than replacing it, so call it on a fresh set. Layout is
        /// type, count, that many entries, then extend. Returns this so it can be chained after
        /// new.
        /// </summary>
        public ConditionSet Read(BinaryReader br)
        {
            _type = br.ReadInt32();
            int conNum = br.ReadInt32();
            for (int i = 0; i < conNum; i++)
            {
                _cons.Add(ConditionEntry.Read(br));
            }
            extend = br.ReadString();
            return this;
        }

        /// <summary>
        /// Must write fields in the same order Read consumes them.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(_type);

            bw.Write(_cons.Count);
            foreach (ConditionEntry con in _cons)
            {
                con.Write(bw);
            }

            bw.Write(extend);
        }
    }
}
