/*
 * Writes five binary lookup files listing events, scenes, buffs, item table rows and action
 * groups. Each file is an Int32 count followed by one LogicObjOptionDictData.WriteData record of
 * id text, name and a queryable flag per entry. The class is a lazily created singleton with no
 * state of its own.
 */
using UnityEngine;
using System.IO;
using GameLogic;
using System.Collections.Generic;

public class GameLogicObjDictManager
{
    private static GameLogicObjDictManager _instance;

    private GameLogicObjDictManager() { }
    public static GameLogicObjDictManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameLogicObjDictManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// 保存数据
    /// </summary>
    public void saveDatas(string path)
    {
        GameWorldManager gwm = GameWorldManager.instance;
        _saveEventDict(path + "event.dict", gwm.eventManager);       
        _saveSceneDict(path + "scene.dict", gwm.sceneManager);       
        _saveBuffDict(path + "buff.dict", BuffFactory.instance);
        _saveItemDict(path + "item.dict");       
        _saveActionDict(path + "action.dict");
    }


    private void _saveEventDict(string filename, GameEventManager gem)
    {
        FileStream fs = new FileStream(filename, FileMode.OpenOrCreate);
        // OpenOrCreate does not clear an existing file, so truncating here stops bytes from a
        // longer earlier file from remaining after the new data.
        fs.SetLength(0);
        BinaryWriter bw = new BinaryWriter(fs);

        bw.Write(gem.eventDataDict.Count);
        foreach (EventData item in gem.eventDataDict.Values)
        {           
            LogicObjOptionDictData.WriteData(bw, item.id, item.name, item.canQuery);
        }

        bw.Close();
        fs.Close();
        fs.Dispose();
    }

    private void _saveSceneDict(string filename, GameSceneManager gsm)
    {
        FileStream fs = new FileStream(filename, FileMode.OpenOrCreate);
        fs.SetLength(0);
        BinaryWriter bw = new BinaryWriter(fs);

        // The count must equal the number of records that follow, so it includes the two fixed
        // records written before the real scenes.
        bw.Write(gsm.scenes.Count + 2); //补多2个 自己家的场景
        LogicObjOptionDictData.WriteData(bw, (-1).ToString(), "自己家", true);//自己家的场景ID 为 -1
        LogicObjOptionDictData.WriteData(bw, (-2).ToString(), "自己学校", true);//自己学校的场景ID 为 -2
        foreach (GameScene item in gsm.scenes.Values)
        {
            // Scene id 1 is the only scene written as not queryable.
            LogicObjOptionDictData.WriteData(bw, item.sceneID.ToString(), gsm.getSceneName(item), (item.sceneID == 1) ? false : true);
        }

        bw.Close();
        fs.Close();
        fs.Dispose();
    }

    private void _saveBuffDict(string filename, BuffFactory bf)
    {
        FileStream fs = new FileStream(filename, FileMode.OpenOrCreate);
        fs.SetLength(0);
        BinaryWriter bw = new BinaryWriter(fs);

        bw.Write(bf.buffDataDict.Count);
        foreach (BuffData item in bf.buffDataDict.Values)
        {
            LogicObjOptionDictData.WriteData(bw,item.tblData.BuffId.ToString(), item.tblData.Name,true);
        }

        bw.Close();
        fs.Close();
        fs.Dispose();
    }

    private void _saveItemDict(string filename)
    {
        Dictionary<int, TBL_Item> itembase = TableDataManager<TBL_Item>.instance.getTbls(0);
        FileStream fs = new FileStream(filename, FileMode.OpenOrCreate);
        fs.SetLength(0);
        BinaryWriter bw = new BinaryWriter(fs);
        bw.Write(itembase.Count);
        foreach (TBL_Item item in itembase.Values)
        {
            LogicObjOptionDictData.WriteData(bw, item.ItemId.ToString(), item.Name, true);
        }
        bw.Close();
        fs.Close();
        fs.Dispose();
    }

    private void _saveActionDict(string filename)
    {
        Dictionary<int, TBL_Action> actionItem = TableDataManager<TBL_Action>.instance.getTbls(0);

        Dictionary<int, LogicObjOptionDictData> actionGroups = new Dictionary<int, LogicObjOptionDictData>();
        // Keeps one record per ClassId, named after the first action with that ClassId found in
        // dictionary order.
        foreach (TBL_Action item in actionItem.Values) //提取action的分组.
        {
            if (!actionGroups.ContainsKey(item.ClassId))
                actionGroups[item.ClassId] = new LogicObjOptionDictData(item.ClassId, item.Name, true);
        }

        FileStream fs = new FileStream(filename, FileMode.OpenOrCreate);
        fs.SetLength(0);
        BinaryWriter bw = new BinaryWriter(fs);
        // The count is the number of distinct groups, not the number of actions.
        bw.Write(actionGroups.Count);
        foreach (LogicObjOptionDictData item in actionGroups.Values)
        {
            LogicObjOptionDictData.WriteData(bw, item.id, item.name, item.canQuery);
        }
        bw.Close();
        fs.Close();
        fs.Dispose();
    }

}
