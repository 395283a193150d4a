/*
 * Keeps one lazily created factory that loads prefabs from Unity's Resources folder and
 * instantiates copies of them. load() scans the parts folder once and maps each Part's partId to
 * its folder and prefab name. createPart and getPartInfo resolve ids through that map, and
 * createUI uses bare names; all three load a prefab on first use into one cache keyed by prefab
 * name. Part lookups made before load() find nothing. releaseAssets empties the cache, so later
 * calls load from Resources again, while create<T> uses neither map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrefabFactory
{
  // --- field
  private static PrefabFactory m_instance;

  /// <summary>
  /// Maps a part id to a two-entry array: index 0 is the Resources folder and index 1 is the prefab
  /// name.
  /// </summary>
  private Dictionary<int, string[]> m_partNameList = new Dictionary<int, string[]>();
  /// <summary>
  /// Keys are bare prefab names without a folder, so a UI prefab and a part prefab with the same
  /// name share one entry.
  /// </summary>
  private Dictionary<string, GameObject> m_gameObjList = new Dictionary<string, GameObject>();

  private string m_exUIPath = "Prefabs/UI/";
  private string m_exPartPath = "Prefabs/Parts/";
  private string m_baseResPath = Application.dataPath + @"/Resources/";

  private PrefabFactory() { }

  // --- acessor
  public static PrefabFactory instance
  {
    get
    {
      // The instance is created on first access.
      if (m_instance == null) m_instance = new PrefabFactory();
      return m_instance;
    }
  }

  // --- public method
  /// 加载预制
  public void load()
  {
    _loadPartNameList(m_exPartPath);

    Resources.UnloadUnusedAssets();
  }

  /// 释放资源
  public void releaseAssets()
  {
    m_gameObjList.Clear();

    Resources.UnloadUnusedAssets();
  }

  /// 创建游戏界面
  public GameObject createUI(string prefabName)
  {
    if (!m_gameObjList.ContainsKey(prefabName))
      m_gameObjList[prefabName] = _loadAsset(m_exUIPath, prefabName) as GameObject;
    return MonoBehaviour.Instantiate(m_gameObjList[prefabName]);
  }

  /// 创建部件
  public Part createPart(int partId)
  {
    string[] info;
    // An unknown id returns null without loading anything.
    if (!m_partNameList.TryGetValue(partId, out info))
      return null;

    if (!m_gameObjList.ContainsKey(info[1]))
      m_gameObjList[info[1]] = _loadAsset(info[0], info[1]) as GameObject;
    return MonoBehaviour.Instantiate(m_gameObjList[info[1]]).GetComponent<Part>();
  }

  /// 获取部件信息
  public void getPartInfo(int partId, out string name, out System.Type tempDataType)
  {
    name = string.Empty;
    tempDataType = null;
    string[] info;
    // An unknown id leaves name empty and tempDataType null.
    if (!m_partNameList.TryGetValue(partId, out info))
      return;

    if (!m_gameObjList.ContainsKey(info[1]))
      m_gameObjList[info[1]] = _loadAsset(info[0], info[1]) as GameObject;

    var part = m_gameObjList[info[1]].GetComponent<Part>();
    // Both values are read from the cached prefab's own Part component, so no instance is created.
    name = part.name.Clone() as string;
    tempDataType = part.tempDataType;
  }

  /// 通用的create,按照Resources目录下的预制体名称来创建
  public T create<T>(string resFilename) where T : UnityEngine.Object
  {
    T tObj = UnityEngine.Resources.Load<T>(resFilename);
    if (tObj == null)
    {
      UnityEngine.Debug.LogWarning("Create Prefab failed! :" + resFilename);
      return null;
    }
    else
      return UnityEngine.Object.Instantiate<T>(tObj);
  }



  // --- private method
  private void _loadPartNameList(string exResPath)
  {
    var parts = Resources.LoadAll<Part>(exResPath);
    foreach (var part in parts)
    {
      // If two prefabs share a partId, the one loaded later replaces the earlier entry.
      m_partNameList[part.partId] = new string[] { exResPath, part.name };
    }
    Debug.LogFormat("Load [{0}] parts.", m_partNameList.Count);
  }

  private UnityEngine.Object _loadAsset(string path, string name)
  {
    // For example, folder "Prefabs/UI/" and name "Menu" load the resource "Prefabs/UI/Menu".
    return Resources.Load(path + name);
  }
}
