/*
 * Builds a set of named game attributes from a sectioned text config, and gives them a common base
 * for logic registration and XML persistence. CreateByConfig reads each "[name]" section and
 * creates the subclass named by its Type key. It stores Desc as the description and passes any
 * other key=value line to the new object's _onLoadConfigData. Later, onLogicDataInit forwards to
 * _onInit, and xml_save/xml_load forward to the subclass save and load hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GameLogic;

/// <summary>
/// Base for every attribute kind; subclasses supply the function and condition tables, reset and
/// the XML body, and may override value, valueString and the config and init hooks.
/// </summary>
public abstract class AttributeObject : ILogicObject
{
	public enum Type
	{
		Null,
		// 数值型
		Value,
		// 字符串
		String,
		// 布尔型
		Bool,
		// 等级型
		Level,
		// 分级型数值
		GradeValue,
		// 状态型
		State,
		// 数值型数组
		ValueArray,
		// 热情型数值
		Zeal,
		// 字符串数组
		StringArray,
		// 等级数组
		LevelArray,
	}

	public Type type
	{
		get { return _type; }
	}

	// 缓冲误差, 小于此就不成变化
	protected static double ERROR_VALUE = 0.00001;
	/// <summary>
	/// Default number of decimal places a subclass rounds its value to when the config gives no
	/// other.
	/// </summary>
	protected static int	DEFAULT_DOT = 5;

	protected string _name;
	public string titleName
	{
		get { return _name; }
	}

	protected string _desc;
	public string desc
	{
		get { return _desc; }
	}

	protected Type _type;

	public abstract Dictionary<string, FunctionData> functionDict { get; }
	public abstract Dictionary<string, ConditionData> conditionDict { get; }

	// 重置
	public abstract void reset();

	public IndexNode<ILogicObject> createIndexNode()
	{
		return new IndexNode<ILogicObject>(_name, this);
	}

	public bool onLogicDataInit(LogicManager lm)
	{
		return _onInit(lm);
	}

	/// <summary>
	/// The base has no numeric or text value: reads give 0 or an empty string, and writes are
	/// ignored unless a subclass overrides them.
	/// </summary>
	public virtual double value
	{
		get { return 0; }
		set { }
	}
	public virtual string valueString
	{
		get { return string.Empty; }
		set { }
	}

	public void xml_save(XmlTextWriter xWriter)
	{
		xml_onSave(xWriter);
	}
	protected abstract void xml_onSave(XmlTextWriter xWriter);

	/// <summary>
	/// Any exception from the subclass loader is replaced by one carrying only this attribute's
	/// name, so the original exception and its message are lost; success always returns true.
	/// </summary>
	public bool xml_load(XmlReader xReader)
	{
		try
		{
			xml_onLoad(xReader);
		}
		catch(Exception)
		{
			throw new Exception("Load failed!:" + titleName);
		}
		return true;
	}
	protected abstract bool xml_onLoad(XmlReader xReader);


	protected virtual bool _onLoadConfigData(string str)
	{
		return true;
	}

	protected virtual bool _onInit(LogicManager lm)
	{
		return true;
	}

	/// <summary>
	/// Expects sections such as "[hp]" followed by lines like "Type=Value", "Desc=..." and subclass
	/// keys. Returns null when the file does not exist, otherwise a map from section name to
	/// attribute.
	/// </summary>
	public static Dictionary<string, AttributeObject> CreateByConfig(string configFilename)
	{
		if (!Func.FileExists(configFilename))
		{
			return null;
		}
		// 读取文件内容
		byte[] configbytes = Func.readBytes(configFilename);
		StreamReader sr = new StreamReader(new MemoryStream(configbytes));
		string name = string.Empty;

		// 返回内容
		Dictionary<string, AttributeObject> rd = new Dictionary<string, AttributeObject>();

		string line = string.Empty;

		do
		{
			// 判断一个 [类名][定义类型]
			if (line.Contains("[") && line.Contains("]"))
			{
				// Splitting on both brackets and dropping empty pieces keeps the first bracketed
				// word, e.g. "[hp][Value]" gives "hp".
				name = line.Split(new char[2] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries)[0];

				// 创建
				if (rd.ContainsKey(name))
				{
					throw new Exception("重复定义:" + name);
				}
				else
				{
					// Reads the section body until end of stream or a line holding a bracket; that
					// line is left in line, so the outer loop treats it as the next header without
					// reading again.
					do
					{
						line = sr.ReadLine();
						// All spaces are removed, so "Max = 100" and "Max=100" parse the same, and
						// values cannot contain spaces.
						line = line.Replace(" ", string.Empty);

						// A key is matched by substring, and Type is tested first, so any line
						// containing "Type" and "=" is treated as the type line.
						if (line.Contains("Type") && line.Contains("="))
						{
							string[] @params = line.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
							if (@params.Length >= 2)
							{
								switch (@params[1])
								{
									case "Value":
										rd[name] = new AttributeValue();
										rd[name]._type = Type.Value;
										rd[name]._name = name;
										break;
									case "GradeValue":
										rd[name] = new AttributeGradeValue();
										rd[name]._type = Type.GradeValue;
										rd[name]._name = name;
										break;
									case "String":
										rd[name] = new AttributeString();
										rd[name]._type = Type.String;
										rd[name]._name = name;
										break;
									case "Bool":
										rd[name] = new AttributeBool();
										rd[name]._type = Type.Bool;
										rd[name]._name = name;
										break;
									case "Level":
										rd[name] = new AttributeLevel();
										rd[name]._type = Type.Level;
										rd[name]._name = name;
										break;
									case "ValueArray":
										rd[name] = new AttributeValueArray();
										rd[name]._type = Type.ValueArray;
										rd[name]._name = name;
										break;
									case "Zeal":
										rd[name] = new AttributeZeal();
										rd[name]._type = Type.Zeal;
										rd[name]._name = name;
										break;
									case "StringArray":
										break;
									case "LevelArray":
										break;
								}
							}
						}
						else if (line.Contains("Desc") && line.Contains("="))
						{
							string[] @params = line.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
							if (@params.Length >= 2)
							{
								// Desc looks up the entry created by Type, so the Type line must
								// come before Desc in a section.
								rd[name]._desc = @params[1];
							}
						}
						else if (line.Contains("="))
						{
							// Keys other than Type and Desc need the object to exist already, so a
							// key placed before Type aborts the whole load with an exception.
							if (rd.ContainsKey(name))
							{
								rd[name]._onLoadConfigData(line);
							}
							else
							{
								throw new Exception("未定义类型:" + name);
							}
						}
					} while (!sr.EndOfStream && !line.Contains("[") && !line.Contains("]"));
				}
			}
			else
			{
				line = sr.ReadLine();
			}
		} while (!sr.EndOfStream);

		sr.Close();
		sr.Dispose();

		return rd;
	}
}
