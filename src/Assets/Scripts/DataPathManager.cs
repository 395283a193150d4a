/*
 * Builds the folder paths the game reads and writes from Unity's application paths; every field
 * except resPrefabLoadPath stays null until init runs, so init must come before any other use.
 * Bundled data sits under streamingAssetsPath, saves under persistentDataPath, and the editor
 * prefab folders under dataPath/Resources.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// 数据路径管理
/// 随包数据在 StreamingAssets 下，存档在 persistentDataPath 下，所有路径以"/"结尾
/// </summary>
public static class DataPathManager
{
    public static string tbls;                              // 数据表 .tbl
    public static string dict;                              // 逻辑对象名称字典 .dict
    public static string logicData;                         // 逻辑数据 attribute.dat
    public static string eventData;                         // 事件数据 EventName.dict、事件文件、res/图片
    public static string sceneData;                         // 场景数据 SceneName.dict、.scene
    public static string saveData;                          // 存档 data.sav、config.ini
    public static string saveData_event;                    // 事件编辑器保存的图片
    public static string resPrefabLoadPath = "Prefabs/";    // Resources.Load 的预制体路径
    public static string prefabScenesData;                  // 编辑器用：场景预制体目录
    public static string prefabPartsData;                   // 编辑器用：部件预制体目录

    public static void init()
    {
        string streamingPath = Application.streamingAssetsPath + "/";
        tbls = streamingPath + "Tables/";
        dict = streamingPath + "Dict/";
        logicData = streamingPath + "Logic/";
        eventData = streamingPath + "Event/";
        sceneData = streamingPath + "Scene/";
        saveData_event = eventData + "res/";

        saveData = Application.persistentDataPath + "/Save/";
        // Does nothing if the folder already exists, so init may run more than once, and later
        // save writes can count on the folder being there.
        Directory.CreateDirectory(saveData);

        // Built from resPrefabLoadPath, so changing that field after init leaves these two paths
        // stale.
        prefabScenesData = Application.dataPath + "/Resources/" + resPrefabLoadPath + "Scenes/";
        prefabPartsData = Application.dataPath + "/Resources/" + resPrefabLoadPath + "Parts/";
    }
}
