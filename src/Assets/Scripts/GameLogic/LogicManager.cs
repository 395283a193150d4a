/*
 * Holds one lazily created LogicManager that registers named logic objects and their variables,
 * builds function and condition entries for paths in an index tree under a fixed root object, and
 * turns method argument strings into readable descriptions. Display names come from five
 * id-to-name tables loaded from binary .dict files by loadDicts. Per-object method extensions are
 * parsed from XML by loadLobjMethodEx into MethodInfoEx records. The static helpers reach the
 * manager through the instance property, but buildObjValueDesc reads the private static field
 * directly, so the instance property must have been used before it runs. MethodInfoEx.getValue
 * maps displayed option keys back to call values.
 */
using System.Collections.Generic;
using UnityEngine;
namespace GameLogic{
	public class LogicManager {
		/// <summary>
		/// Keyed by titleName and filled by registerLogicObject, which refuses a second object with
		/// the same title.
		/// </summary>
		private Dictionary<string, ILogicObject>  _logicObjectDist = new Dictionary<string,ILogicObject>();
		/// <summary>
		/// Keyed by the owner's title followed directly by the variable name, with no separator.
		/// Owner "AB" with variable "C" and owner "A" with variable "BC" therefore share the key
		/// "ABC", and the second one is rejected.
		/// </summary>
		private Dictionary<string, VariateObject>  _logicVariateDist = new Dictionary<string,VariateObject>();

		/// <summary>
		/// Filled by loadLobjMethodEx and keyed by each Item element's name attribute. A later Item
		/// with the same name replaces the earlier one.
		/// </summary>
		private Dictionary<string,LobjMethodExtend> m_lobjMethodExDict=new Dictionary<string, LobjMethodExtend>();

		/// <summary>
		/// These five tables map an id to display data. buildObjValueDesc picks one by argument
		/// type, and _loadDict refills each one from its own .dict file.
		/// </summary>
		private Dictionary<string,LogicObjOptionDictData>  m_eventNameDict = new Dictionary<string,LogicObjOptionDictData>();
		private Dictionary<string,LogicObjOptionDictData>  m_sceneNameDict = new Dictionary<string,LogicObjOptionDictData>();
		private Dictionary<string,LogicObjOptionDictData>  m_buffNameDict = new Dictionary<string,LogicObjOptionDictData>();
		private Dictionary<string,LogicObjOptionDictData>  m_itemNameDict = new Dictionary<string,LogicObjOptionDictData>();
		private Dictionary<string,LogicObjOptionDictData>  m_actionNameDict = new Dictionary<string,LogicObjOptionDictData>();
			



		private static LogicManager _instance = null;
		/// <summary>
		/// Created on first access, and that access also runs init, so root is set before any
		/// caller can reach it.
		/// </summary>
		public static LogicManager instance{
			get{
				if (_instance == null) {
					_instance = new LogicManager();
					_instance.init();
				}
				return _instance;
			}
		}

		private IndexNode<ILogicObject> _root;
		public IndexNode<ILogicObject> root{
			get{
				return _root;
			}
		}
		public Dictionary<string, ILogicObject>  logicObjectDist{
			get{
				return _logicObjectDist;
			}
		}
		public Dictionary<string, VariateObject >  logicVariateDist{
			get{
				return _logicVariateDist;
			}
		}

		public Dictionary<string, LobjMethodExtend > lobjMethodExDict{
			get{
				return m_lobjMethodExDict;
			}
		}
		public Dictionary<string, LogicObjOptionDictData > eventNameDict{
			get{
				return m_eventNameDict;
			}
		}
		public Dictionary<string, LogicObjOptionDictData > sceneNameDict{
			get{
				return m_sceneNameDict;
			}
		}
		public Dictionary<string, LogicObjOptionDictData> buffNameDict{
			get{
				return m_buffNameDict;
			}
		}
		public Dictionary<string, LogicObjOptionDictData> itemNameDict{
			get{
				return m_itemNameDict;
			}
		}
		public Dictionary<string, LogicObjOptionDictData> actionNameDict{
			get{
				return m_actionNameDict;
			}
		}

		private LogicManager(){
		}
			
		public bool init(){
			// The root node wraps a private RootLogicObject. Path lookups in find and
			// findLogicObject start here.
			this._root = new RootLogicObject ().createIndexNode();

			return true;
		}

		/// <summary>
		/// Returns false and keeps the existing object when the title is already taken.
		/// </summary>
		public bool registerLogicObject(ILogicObject lo){
			if (_logicObjectDist.ContainsKey (lo.titleName)) {
				Debug.LogWarning("逻辑对象重名!: "+lo.titleName);
				return false;
			}
			_logicObjectDist [lo.titleName] = lo;
			return true;
		}

		public bool registerLogicVariate(ILogicObject owner,VariateObject vo ){
			string voName =owner.titleName+vo.name ;
			if (_logicVariateDist.ContainsKey (voName)) {
				Debug.LogWarning("逻辑变量重名!: "+voName);
				return false;
			}
			_logicVariateDist [voName] = vo;
			return true;
		}

		/// <summary>
		/// When the path does not resolve in the tree, the entry is built from raw fields only
		/// (paths, name and argument string) with no node attached. Otherwise the node-based
		/// constructor is used, with true as its first argument.
		/// </summary>
		public static FunctionEntry buildFunctionEntry(List <string> paths,string funcName,string valueStr){
			IndexNode<ILogicObject> node = instance._root.find(paths);
			FunctionEntry fe;
			if (node == null) { //临时方法

				fe = new FunctionEntry();
				fe.paths = paths;
				fe.funcName = funcName;
				fe.argsStr =valueStr;
			} else {
				fe=new FunctionEntry(true,node,funcName,valueStr);			
				fe.paths = paths;
			}
				
				
			return fe;
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException if the name was never registered. The
		/// entry gets a fresh node from createIndexNode and false as its first argument.
		/// </summary>
		public static FunctionEntry buildFunctionEntry(string logicObjName,string funcName,string valueStr ){
			ILogicObject lo =instance._logicObjectDist [logicObjName];
			return new FunctionEntry (false,lo.createIndexNode(), funcName,  valueStr);
		}

		/// <summary>
		/// Uses the same resolve-or-raw pattern as the path-based buildFunctionEntry, but for
		/// conditions.
		/// </summary>
		public static ConditionEntry buildConditionEntry(List <string> paths,string condName,string valueStr){
			IndexNode<ILogicObject> node = instance._root.find(paths);
			ConditionEntry ce;
			if (node == null) { //临时方法
				
				ce = new ConditionEntry();
				ce.paths = paths;
				ce.condName = condName;
				ce.argsStr =valueStr;
			} else {
				ce=new ConditionEntry(true,node,condName,valueStr);			
				ce.paths = paths;
			}


			return ce;
		}

		public static ConditionEntry buildConditionEntry(string logicObjName,string condName,string valueStr ){
			ILogicObject lo =instance._logicObjectDist [logicObjName];
			return new ConditionEntry(false,lo.createIndexNode(), condName,  valueStr);
		}

		/// <summary>
		/// Fills a description template with argument values, after splitting args on commas and
		/// dropping empty parts. If desc holds brackets, each "[i]" placeholder is replaced: typed
		/// indexes get the display name from buildObjValueDesc, and any further arguments get their
		/// raw value. Without brackets, the described values are appended after desc, separated by
		/// commas. Example: desc "Go to [0]", format [Scene] and args "12", with scene 12 named
		/// "Port", gives "Go to Port".
		/// </summary>
		public static string buildMethodDesc(List<ArgsInputType> argsFormatList,string args,string desc){
			string[] argsArr=args.Split(new char[]{ ',' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (desc.Contains ("[") && desc.Contains ("]")) {
				int count = 0;
				for (int i = 0; i < argsFormatList.Count; i++) {
					ArgsInputType type = argsFormatList [i];
					string value = argsArr [i];
					string head ="[" + i + "]";
					if (desc.Contains (head)) {

						desc=desc.Replace (head, buildObjValueDesc (type, value));
					}
					
					count++;
				}
				// Arguments beyond the typed format are substituted verbatim, since no type says
				// which table to consult.
				if(argsArr.Length>count){
					for(int i=count;i<argsArr.Length;i++){
						string value = argsArr [i];
						string head ="[" + i + "]";
						if (desc.Contains (head)) {

							desc=desc.Replace (head, value);
						}

					}
				}

			} else {
				for (int i = 0; i < argsFormatList.Count; i++) {
					ArgsInputType type = argsFormatList [i];
					string value = argsArr [i];
					desc = desc + buildObjValueDesc (type, value) + ",";
				}
				// Drops the comma added after the last value.
				if (argsFormatList.Count > 0)
					desc = desc.Substring (0, desc.Length - 1);
			}
			// Removes any brackets still present. A placeholder with no matching argument loses
			// only its brackets, so "[3]" becomes "3".
			desc=desc.Replace("[",string.Empty);
			desc=desc.Replace("]",string.Empty);
			return desc; 
		}

		/// <summary>
		/// Returns the table's name for the id when the matching table has that id, and otherwise
		/// returns the value unchanged. Types with no table, such as Int, also fall through to the
		/// raw value.
		/// </summary>
		public static string buildObjValueDesc(ArgsInputType type,string value){
			switch(type){
			case ArgsInputType.Scene:
				if (!_instance.m_sceneNameDict.ContainsKey (value))
					return value;
				else
					return _instance.m_sceneNameDict [value].name;
			case ArgsInputType.Event:
				if (!_instance.m_eventNameDict.ContainsKey (value))
					return value;
				else
					return _instance.m_eventNameDict [value].name;
			case ArgsInputType.Item:
				if (!_instance.m_itemNameDict.ContainsKey (value))
					return value;
				else
					return _instance.m_itemNameDict [value].name;
			case ArgsInputType.Buff:
				if (!_instance.m_buffNameDict.ContainsKey (value))
					return value;
				else
					return _instance.m_buffNameDict [value].name;
			case ArgsInputType.ActionClass:
				if (!_instance.m_actionNameDict.ContainsKey (value))
					return value;
				else
					return _instance.m_actionNameDict [value].name;
			}
			return value;
		}

		/// <summary>
		/// Enum.Parse throws ArgumentException for a name that is not an ArgsInputType member.
		/// Empty parts are skipped, so "Scene,,Item" yields two entries.
		/// </summary>
		public static List<ArgsInputType> buildArgsFormats(string argsFormat){
			string[] argsFormatArr=argsFormat.Split(new char[]{ ',' }, System.StringSplitOptions.RemoveEmptyEntries);
			List<ArgsInputType> argsFormatList = new List<ArgsInputType> ();
			foreach (string type in argsFormatArr) {
				argsFormatList.Add((ArgsInputType)System.Enum.Parse (typeof(ArgsInputType),type));
			}		
			return argsFormatList;
		}

		/// <summary>
		/// Walks one child per path segment, starting from the root. An empty list returns the
		/// root's object, and any missing segment logs a warning and returns null.
		/// </summary>
		public ILogicObject findLogicObject(List<string> paths){

			IndexNode<ILogicObject> node = _root;
			foreach (string path in paths) {
				if (node == null || !node.children.ContainsKey (path)) {
					Debug.LogWarning ("错误的路径! :" + path + "(" + paths.ToString () + ")");
					return null;
				}
				node = node.children [path];


			}
			return node.obj;
		}

		/// <summary>
		/// Writes the tree, through the root node's xml_save, inside a single indented Root
		/// element. Any existing file at filename is overwritten.
		/// </summary>
		public void xml_saveStructureTree(string filename){

			System.Xml.XmlTextWriter xTextWriter=new System.Xml.XmlTextWriter(filename,null);
			xTextWriter.Formatting = System.Xml.Formatting.Indented;
			xTextWriter.WriteStartElement("Root");

			this._root.xml_save (xTextWriter);

			xTextWriter.WriteEndElement();
			xTextWriter.Close();
		}
		private void _xml_saveLogicObjData(ILogicObject lo,System.Xml.XmlTextWriter xWriter){
		}

		/// <summary>
		/// The file names are joined to path by plain concatenation, so path needs its own trailing
		/// separator. A missing file leaves that table unchanged.
		/// </summary>
		public void loadDicts(string path){
			// -- event
			_loadDict(path+"event.dict",ref m_eventNameDict);
			// -- scene
			_loadDict(path+"scene.dict",ref m_sceneNameDict);
			// -- buff
			_loadDict(path+"buff.dict",ref m_buffNameDict);
			// -- item
			_loadDict(path+"item.dict",ref m_itemNameDict);
			// -- action
			_loadDict(path+"action.dict",ref m_actionNameDict);
		}
	

		/// <summary>
		/// The binary layout is a 32-bit count followed by that many records of id string, name
		/// string and bool, as read by ReadData. The table is cleared only after the file is found.
		/// Add throws on a repeated id, which leaves the table partly filled.
		/// </summary>
		private bool _loadDict(string filename,ref Dictionary<string,LogicObjOptionDictData> result){
			if (!Func.FileExists (filename)) {
				return false;
			}
			System.IO.BinaryReader br = new System.IO.BinaryReader(new System.IO.MemoryStream( Func.readBytes(filename)));
			result.Clear ();
			int c = br.ReadInt32 ();
			for (int i = 0; i < c; i++) {
				LogicObjOptionDictData data= LogicObjOptionDictData.ReadData (br);
				result.Add (data.id, data);
			}

			return true;
		}

		private bool _checkData(){
			return true;
		}
			




		/// <summary>
		/// Reads elements in document order. Each Item starts and registers a new LobjMethodExtend,
		/// and each following Cond or Func is parsed by MethodInfoEx.loadXml and added to the most
		/// recent Item. A Cond or Func before any Item has no target and ends the read through the
		/// exception path. Any exception is logged and returns false, and entries read before it
		/// stay in the dictionary.
		/// </summary>
		public bool loadLobjMethodEx(string filename){
			if (!Func.FileExists (filename)) {
				return false;
			}
				
			System.Xml.XmlTextReader xReader=new System.Xml.XmlTextReader(new System.IO.MemoryStream( Func.readBytes(filename)));
			// With no resolver set, external entities and DTD references are not fetched.
			xReader.XmlResolver = null;
			LobjMethodExtend LME = null;
			try{
				
				while (xReader.Read ()) {
					if (xReader.NodeType == System.Xml.XmlNodeType.Element) {
						switch (xReader.Name) {
						case "Item":
							LME = new LobjMethodExtend (); 
							LME.lobjName = xReader.GetAttribute ("name");
							m_lobjMethodExDict [LME.lobjName] = LME;
							break;
						case "Cond":
							MethodInfoEx MIF = new MethodInfoEx ();
							if (MIF.loadXml (xReader)) {
								LME.condMethodExList.Add (MIF);
							}
							break;
						case "Func":
							MethodInfoEx MIF2 = new MethodInfoEx ();
							if (MIF2.loadXml (xReader)) {
								LME.funcMethodExList.Add (MIF2);
							}
							break;
						}
					}
				}

			}catch(System.Exception e){
				xReader.Close ();
				Debug.LogException (e);
				return false;
			}
			xReader.Close ();
			return true;
		}





		/// <summary>
		/// Object behind the root node. It has no functions or conditions (both properties return
		/// null), and its node is labelled with a fixed string.
		/// </summary>
		private class RootLogicObject:ILogicObject{
			public string titleName {
				get {
					return "其他";
				}
			}
			public Dictionary<string, FunctionData> functionDict{
				get{
					return null;
				}
			}	
			public Dictionary<string, ConditionData> conditionDict{
				get{
					return null;
				}
			}	
			public IndexNode<ILogicObject> createIndexNode(){
				return new IndexNode<ILogicObject>("选项",this);
			}
		}
	}




	public class MethodInfo{
		public string name;
		public string argsFomt;
		public string argsDesc;
		public string desc;
		public bool showDesc;
		public MethodInfo(string n,string f,string d,bool show=false){
			name = n;
			argsFomt = f;
			desc = d;
			showDesc = show;
		}

		public MethodInfo(){
		}
	}

	public class MethodInfoEx:MethodInfo{
		public string methodName;
		// ArgsInputType-0,1,2
		public List<int> argsTypeList=new List<int>();
		// 对应值类型,true key 描述替代 为MethodExtendCond方法要求值
		public Dictionary<int,Dictionary<string,string>> argsOptionDict=new Dictionary<int, Dictionary<string, string>>();

		public MethodInfoEx(){

		}

		/// <summary>
		/// 将描述值,转换为调用方法值..具体分配去方法定义
		/// </summary>
		/// <returns>The value.</returns>
		/// <param name="args">Arguments.</param>
		public string getValue(string args){
			
			string[] argsArr=args.Split(new char[]{ ',' }, System.StringSplitOptions.RemoveEmptyEntries);
			// The argument count must equal the number of parsed argument kinds. A mismatch logs
			// an error and returns null.
			if (argsArr.Length != argsTypeList.Count) {
				Debug.LogError ("参数量不匹配! :"+args);
				return null;
			}
			string ret = string.Empty;
			// Plain values pass through, and dropdown values are swapped for their option text.
			// Example: kinds [0,2], option map {"[1]":"Left"} and args "5,[1]" build "5,Left," and
			// return "5,Left".
			for (int i = 0; i < argsTypeList.Count; i++) {
				int type = argsTypeList [i];

				switch (type) {
				case 0: // int
				case 1: // 负数
					ret += (argsArr [i] + ",");
					break;
				case 2: //dropdown
					// The dropdown value must be a key of this argument's option map, or the
					// lookup throws KeyNotFoundException.
					ret+=(argsOptionDict[i] [argsArr[i]] + ",");
					break;
				}
			}
			return ret.Length > 0 ? ret.Substring (0,ret.Length-1) : ret;
		}
			

		//参数定义:args1 args2 args3 ...为输入类型
		//键值定义输入类型:
		//					-value 负数
		//					value 正常value (用于临时方法调试)
		//					[options..]###options #左侧为返回值,右侧为描述
		//  方法名  value  -value [1],[2]  [...
		public bool loadXml(System.Xml.XmlReader xReader){
			// State is reset first, so the same instance can be reloaded. Attributes args0, args1
			// and so on are read in order until the first missing index, so a gap ends the list.
			argsTypeList.Clear ();
			argsOptionDict.Clear ();
			argsFomt = string.Empty;
			string str = string.Empty;
			name=xReader.GetAttribute ("name");
			str= xReader.GetAttribute ("showDesc");
			// bool.Parse accepts only true or false text, in any case, and throws otherwise.
			showDesc = str == null ? false : bool.Parse (str);
			str = xReader.GetAttribute ("desc");
			desc = str == null ? string.Empty : str;
			methodName = xReader.GetAttribute ("method");
			//******* 参数展开
			int c = 0;
			int i = 0;
			while ((str= xReader.GetAttribute ("args"+i)) != null) {


				//--------------------- 移除空格
				str=str.Replace(" ",string.Empty);
				if(str=="-value"){
					argsFomt+= ArgsInputType.Minus.ToString()+",";
					argsTypeList.Add (1);
				}else if(str=="value"){
					argsFomt+=ArgsInputType.Int.ToString()+",";
					argsTypeList.Add (0);
				}
				else if(str.Contains("[")&&str.Contains("]")){
					c++;
					if(c>2){
						Debug.LogError("= =预留错误,dropDown过多...");
					}else if(c==2){
						argsFomt=argsFomt.Replace(ArgsInputType.Dropdown.ToString()+",",string.Empty);
						argsFomt+=ArgsInputType.DropdownRange.ToString()+",";
						argsTypeList.Add (2);
						Dictionary<string,string> finalDict=new Dictionary<string, string>();
						argsOptionDict[i]= finalDict;
						string[] cutArr=str.Split(new char[]{ ',' }, System.StringSplitOptions.RemoveEmptyEntries);
						int icnt;
						// Each option is split after its last ']': "[1]Left" stores key "[1]" with
						// text "Left". An option with no ']' gets an empty key and keeps its whole
						// text.
						foreach(string cut in cutArr){
							icnt=cut.LastIndexOf(']')+1;
							finalDict[cut.Substring(0,icnt)]=cut.Substring(icnt,cut.Length-icnt);
						}
					}else{
						
						argsFomt+=ArgsInputType.Dropdown.ToString()+",";
						argsTypeList.Add (2);
						Dictionary<string,string> finalDict=new Dictionary<string, string>();
						argsOptionDict[i]= finalDict;
						
						string[] cutArr=str.Split(new char[]{ ',' }, System.StringSplitOptions.RemoveEmptyEntries);
						int icnt;
						foreach(string cut in cutArr){
							icnt=cut.LastIndexOf(']')+1;
							finalDict[cut.Substring(0,icnt)]=cut.Substring(icnt,cut.Length-icnt);
						}
					}




				}else{
					// Any other text is appended as it is, with no trailing comma.
					argsFomt+=str;
				}



				i++;
			}
			// Removes the final character, normally the comma after the last entry.
			if (!string.IsNullOrEmpty(argsFomt)) {
				argsFomt=argsFomt.Substring (0, argsFomt.Length - 1);
			}
			return true;
		}
	}

	public class LogicObjData{
		public string type;
		public List<MethodInfo>  condList=new List<MethodInfo>();
		public List<MethodInfo>  funcList=new List<MethodInfo>();
	}

	public class LobjMethodExtend{
		public string lobjName;
		public List<MethodInfoEx>  condMethodExList=new List<MethodInfoEx>();
		public List<MethodInfoEx>  funcMethodExList=new List<MethodInfoEx>();
	}



	/// <summary>
	/// Record for one .dict entry. writeData and WriteData write, and readData and ReadData read,
	/// in the same order: id string, name string, bool.
	/// </summary>
	[UnityEngine.SerializeField]
	public struct LogicObjOptionDictData{
		public string id;
		public string name;
		public bool canQuery;
		public LogicObjOptionDictData(string id,string name,bool query){
			this.id = id;
			this.name = name;
			this.canQuery = query;
		}
		public LogicObjOptionDictData(int id,string name,bool query){
			this.id = id.ToString ();
			this.name = name;
			this.canQuery = query;
		}
		public void writeData(System.IO.BinaryWriter bw){
			bw.Write (id);
			bw.Write (name);
			bw.Write (canQuery);
		}
		public void readData(System.IO.BinaryReader br){
			this.id=br.ReadString();
			this.name = br.ReadString();
			this.canQuery = br.ReadBoolean();
		}
		public static void WriteData(System.IO.BinaryWriter bw,string id,string name,bool query=true){
			bw.Write (id);
			bw.Write (name);
			bw.Write (query);
		}
		public static LogicObjOptionDictData ReadData(System.IO.BinaryReader br){
			// C# evaluates arguments left to right, so the three reads follow the order in which
			// the fields were written.
			return new LogicObjOptionDictData(br.ReadString(),br.ReadString(),br.ReadBoolean() );
		}
	}
	/// <summary>
	/// Named numeric variable, which registerLogicVariate keys by its owner's title plus this name.
	/// </summary>
	public class VariateObject{
		public string name;
		public double value;
		public VariateObject(string name,double value){
			this.name = name;
			this.value = value;
		}
		public VariateObject(){
			name = string.Empty;
			value = 0;
		}

	}
}
