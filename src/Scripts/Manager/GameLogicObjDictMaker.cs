using UnityEngine;

/// <summary>
/// 逻辑对象名称字典生成：与游戏主场景一同加载，游戏世界加载完后写出 .dict 文件
/// </summary>
public class GameLogicObjDictMaker : MonoBehaviour
{
    /// <summary>
    /// Start runs after every object of the loaded scene has had Awake.
    /// </summary>
    void Start()
    {
        GameLogicObjDictManager.instance.saveDatas(DataPathManager.dict);
    }
}
