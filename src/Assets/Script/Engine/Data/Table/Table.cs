using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// 数据表,可以通过codeGenerator.exe工具自动生成tbl和cs文件
/// </summary>
public class Table
{
    string[] _field_name;
    List<List<Field>> _row = new List<List<Field>>();

    public string[] FieldName {
        get {
            return _field_name;
        }
    }

    public List<List<Field>> Data {
        get {
            return _row;
        }
    }

    /// <summary>
    /// 读取tbl数据表
    /// </summary>
    /// <param name="reader"></param>
    /// <returns></returns>
    public bool load(TableReader reader) {
        byte[] header = reader.ReadBytes(4);
        if (header[0] != 'T' || header[1] != 'B' || header[2] != 'L' || header[3] != '\0') {
            return false; //！文件头必须为TBL\0
        }

        ulong col_num = reader.ReadCompressedULong(); //！字段数量
        _field_name = new string[col_num];
        FieldLoader[] cols = new FieldLoader[col_num]; //！字段加载器

        byte[] types = reader.ReadBytes((int)col_num);
        int version = reader.ReadInt(); //！版本暂定0

        for (int i = 0; i < types.Length; i++) {
            bool isArrayType = (types[i] & 0x40) == 0x40;
            switch (types[i] & 0x3F) {
                case 0x01: //!整形
                    if (isArrayType) {
                        cols[i] = new FieldIntArray();
                    } else {
                        cols[i] = new FieldInt();
                    }
                    break;
                case 0x02: //！浮点型
                    if (isArrayType) {
                        cols[i] = new FieldFloatArray();
                    } else {
                        cols[i] = new FieldFloat();
                    }
                    break;
                case 0x03: //! 字符串类型
                    if (isArrayType) {
                        cols[i] = new FieldStringArray();
                    } else {
                        cols[i] = new FieldString();
                    }
                    break;
            }
            _field_name[i] = reader.ReadString(); //！列名
        }

        int row = (int)reader.ReadCompressedULong(); //！行数据
        for (int i = 0; i < row; i++) {
            _row.Add(new List<Field>());
            for (int j = 0; j < _field_name.Length; j++) {
                _row[i].Add(cols[j].load(reader));
            }
        }
        return true;
    }

    /// <summary>
    /// 载入第row行数据到结构体res
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="row"></param>
    /// <param name="res"></param>
    /// <returns>res数据结构成员顺序需与tbl数据段一致</returns>
    public bool loadRow<T>(int row, out T res) {
        res = default(T);
        if (_row == null || _row[row] == null) {
            return false;
        }

        Type type = typeof(T);
        FieldInfo[] fields = type.GetFields();
        if (_field_name.Length != fields.Length) {
            return false;
        }

        object res_sp = res;
        for (int i = 0; i < fields.Length; i++) {
            FieldInfo field = fields[i];
            if (field.Name != _field_name[i]) {
                return false;
            }

            Field f = _row[row][i];
            if (f is FieldInt) {
                field.SetValue(res_sp, f.Int);
            } else if (f is FieldFloat) {
                field.SetValue(res_sp, f.Float);
            } else if (f is FieldString) {
                field.SetValue(res_sp, f.String);
            } else if (f is FieldIntArray) {
                field.SetValue(res_sp, f.IntArray);
            } else if (f is FieldFloatArray) {
                field.SetValue(res_sp, f.FloatArray);
            } else if (f is FieldStringArray) {
                field.SetValue(res_sp, f.StringArray);
            } else {
                return false;
            }
        }
        res = (T)res_sp;
        return true;
    }

    /// <summary>
    /// 字段值
    /// </summary>
    public class Field {
        /// <summary>
        /// 传入的类型与本对象类型不符时抛出
        /// </summary>
        public class InvalidType : Exception { }

        /// <summary>
        /// 是否为空值
        /// </summary>
        public virtual bool IsNull
        {
            get { return false; }
        }
        public virtual int Int
        {
            get { throw new InvalidType(); }
        }
        public virtual float Float
        {
            get { throw new InvalidType(); }
        }
        public virtual string String
        {
            get { throw new InvalidType(); }
        }
        public virtual int[] IntArray
        {
            get { throw new InvalidType(); }
        }
        public virtual float[] FloatArray
        {
            get { throw new InvalidType(); }
        }
        public virtual string[] StringArray
        {
            get { throw new InvalidType(); }
        }
    }

    private abstract class FieldLoader : Field {
        public abstract Field load(TableReader reader);
    }
    /// <summary>
    /// int整型
    /// </summary>
    private class FieldInt : FieldLoader {
        int _value;
        bool _null = true;
        public override bool IsNull
        {
            get { return _null; }
        }
        public override int Int
        {
            get { return _value; }
        }

        public override Field load(TableReader reader) {
            return new FieldInt() {
                _null = reader.ReadBool(),
                _value = reader.ReadInt()
            };
        }
    }
    /// <summary>
    /// float单浮点型
    /// </summary>
    private class FieldFloat : FieldLoader {
        float _value;
        bool _null = true;
        public override bool IsNull
        {
            get { return _null; }
        }
        public override float Float
        {
            get { return _value; }
        }

        public override Field load(TableReader reader) {
            return new FieldFloat() {
                _null = reader.ReadBool(),
                _value = reader.ReadFloat()
            };
        }
    }
    /// <summary>
    /// string字符型
    /// </summary>
    private class FieldString : FieldLoader {
        string _value;
        public override string String
        {
            get { return _value; }
        }

        public override Field load(TableReader reader) {
            return new FieldString() {
                _value = reader.ReadString()
            };
        }
    }
    /// <summary>
    /// int[]整型数组
    /// </summary>
    private class FieldIntArray : FieldLoader {
        int[] _value;
        public override int[] IntArray
        {
            get { return _value; }
        }

        public override Field load(TableReader reader) {
            FieldIntArray res = new FieldIntArray();
            ulong count = reader.ReadCompressedULong();
            if (count > 0) {
                res._value = new int[count];
                for (int i = 0; i < res._value.Length; i++) {
                    res._value[i] = reader.ReadInt();
                }
            }
            return res;
        }
    }
    /// <summary>
    /// float[]浮点数组
    /// </summary>
    private class FieldFloatArray : FieldLoader {
        float[] _value;
        public override float[] FloatArray
        {
            get { return _value; }
        }

        public override Field load(TableReader reader) {
            FieldFloatArray res = new FieldFloatArray();
            ulong count = reader.ReadCompressedULong();
            if (count > 0) {
                res._value = new float[count];
                for (int i = 0; i < res._value.Length; i++) {
                    res._value[i] = reader.ReadFloat();
                }
            }
            return res;
        }
    }
    /// <summary>
    /// string[]字符串数组
    /// </summary>
    private class FieldStringArray : FieldLoader {
        string[] _value;
        public override string[] StringArray
        {
            get { return _value; }
        }

        public override Field load(TableReader reader) {
            FieldStringArray res = new FieldStringArray();
            ulong count = reader.ReadCompressedULong();
            if (count > 0) {
                res._value = new string[count];
                for (int i = 0; i < res._value.Length; i++) {
                    res._value[i] = reader.ReadString();
                }
            }
            return res;
        }
    }
}
