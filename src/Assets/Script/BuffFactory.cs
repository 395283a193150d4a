/*
 * Lazily created singleton that turns every TBL_Buff row of table 0 into a BuffData stored under
 * the row's key. init must run before getBuffData, and only once GameWorld.Player exists, because
 * BuffData reads it.
 */
using System.Collections.Generic;

public class BuffFactory
{
    #region 成员变量
    private static BuffFactory m_instance;
    private Dictionary<int, BuffData> _buffDataDict = new Dictionary<int, BuffData>();
    #endregion

    #region 成员方法
    private BuffFactory()
    {

    }

    public Dictionary<int, BuffData> buffDataDict
    {
        get
        {
            return _buffDataDict;
        }
    }

    public static BuffFactory instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new BuffFactory();
            }

            return m_instance;
        }
    }

    public bool init()
    {
        Dictionary<int, TBL_Buff> tblDict = TableDataManager<TBL_Buff>.instance.getTbls(0);

        if (tblDict == null)
        {
            return false;
        }

        // Running init again overwrites matching keys but keeps keys that are no longer in the
        // table.
        foreach (var key in tblDict.Keys)
        {
            _buffDataDict[key] = new BuffData(tblDict[key]);
        }

        return true;
    }

    public BuffData getBuffData(int idx)
    {
        // An unknown id gives null instead of throwing.
        if (!_buffDataDict.ContainsKey(idx))
        {
            return null;
        }

        return _buffDataDict[idx];
    }

    void Start()
    {

    }

    void Update()
    {

    }

    #endregion

}
