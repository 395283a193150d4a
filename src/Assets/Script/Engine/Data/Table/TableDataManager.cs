using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 简易版伪ORM机制
/// 通过数据结构隐射到数据表,在内存中建立名对应关系,便于查询调用
/// 带有语言属性,所以动态修改语言只需调整lang的设置
/// </summary>
public class TableDataManager<T> where T : struct
{
    static TableDataManager<T> m_instance;
    public static TableDataManager<T> instance
    {
        get {
            if (TableDataManager<T>.m_instance == null)
                TableDataManager<T>.m_instance = new TableDataManager<T>();

            return TableDataManager<T>.m_instance;
        }
    }

    /// <summary>
    /// 获取变量名-变量数据的 字典列表
    /// 默认提供Table[0]
    /// </summary>
    /// <param name="idx"></param>
    public Dictionary<int, T> getTbls(int idx = 0)
    {
        MainGame.Language lang = MainGame.Language.Null;
        if (!_languageDict.ContainsKey(MainGame.Language.Null))
        {
            lang = MainGame.instance.language;
        }

        if (!_languageDict.ContainsKey(lang) || _languageDict[lang].Count <= idx)
        {
            return null;
        }

        return _languageDict[lang][idx];
    }

    /// <summary>
    /// 修改字典的引用
    /// </summary>
    public void setTbls(Dictionary<int, T> tbls, int idx = 0)
    {
        MainGame.Language lang = MainGame.Language.Null;
        if (!_languageDict.ContainsKey(MainGame.Language.Null))
        {
            lang = MainGame.instance.language;
        }

        if (!_languageDict.ContainsKey(lang) || _languageDict[lang].Count <= idx)
        {
            return;
        }

        _languageDict[lang][idx] = tbls;
    }

    private Dictionary<MainGame.Language, List<Dictionary<int, T>>> _languageDict = new Dictionary<MainGame.Language, List<Dictionary<int, T>>>();

    /// <summary>
    /// 加载数据表
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public bool load(string filename, MainGame.Language language = MainGame.Language.Null)
    {
        //! 加载tbl文件
        TableReader r = new TableReader(Func.readBytes(filename));
        Table tbl = new Table();
        if (!tbl.load(r))
        {
            r.Close();
            Debug.Log("Load " + filename + "failed!");
            return false;
        }

        //! 加载数据
        int num = tbl.Data.Count;
        Dictionary<int, T> dict = new Dictionary<int, T>();
        for (int i = 0; i < num; i++)
        {
            T data;
            if (!tbl.loadRow(i, out data))
            {
                Debug.LogError("tbl Data Format is Wrong! :" + filename + "/row " + i);
                r.Close();
                return false;
            }

            System.Reflection.FieldInfo[] infos = typeof(T).GetFields();
            int key = (int)infos[0].GetValue(data);
            if (key != 0)
            {
                //! 主键为0的数据无效
                dict[key] = data;
            }
        }

        if (dict.Count > 0)
        {
            if (!_languageDict.ContainsKey(language))
            {
                _languageDict[language] = new List<Dictionary<int, T>>();
            }
            _languageDict[language].Add(dict);
        }

        r.Close();
        Debug.LogFormat("Load " + filename + " Ok. [{0}]", dict.Count);
        return true;
    }
}
