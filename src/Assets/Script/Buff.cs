/*
 * Tracks timed status effects on a Player and saves and restores them as XML. A Buff holds a stack
 * count and three counters (minute, day, year), applies its one-time effects through
 * BuffData.operateOnce, fires periodic effects as counters advance, and asks its BuffController to
 * drop it when its total time or remove condition is reached. BuffController keeps every live Buff
 * in three matching indexes (a list, a map by buff id, a map by class id), enforces one buff per
 * id and level precedence within a class, and forwards minute, day and year ticks to each buff.
 * Creating a Buff with onLoad false registers it with the controller. Loading instead rebuilds the
 * indexes after all buffs are read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using GameLogic;

/// <summary>
///  Buff
///   ◆ Buff是附在角色身上的一系列属性变化过程的简称
///      - 有始、有终
///      - 变更一个或多个阶段的数值，以完成整个变化
///      - 部分Buff完全不变
/// </summary>
public class Buff
{
    private Player m_owner;                 // 所属角色
    private BuffData m_data;                // Buff数据
    private int m_count;                    // 层数
    /// <summary>
    /// Each counter counts elapsed units of its own kind since creation or the last stack change,
    /// which clears all three.
    /// </summary>
    private int m_timerMinute;              // 分钟计时
    private int m_timerDay;                 // 天计时
    private int m_timerYear;                // 年计时
    private int m_cycleCount;               // 周期触发次数
    private bool m_actived;                 // 是否已激活
    /// <summary>
    /// Holds the entries returned by operateOnce so they can be released on deactivation, removal
    /// or stack change, and saved with the buff.
    /// </summary>
    private Buffer m_buffer;                // 一次性效果缓存
    private BuffController m_controller;    // 所属管理器

    /// <summary>
    /// With onLoad true, neither effects nor flags are applied and the controller is not told;
    /// BuffController.xml_load then fills its indexes directly.
    /// </summary>
    public Buff(Player owner, BuffData data, BuffController bc, int count = 1, bool onLoad = false)
    {
        m_owner = owner;
        m_controller = bc;
        m_data = data;
        m_count = count;

        if (!onLoad)
        {
            // Applies the effects and registers this buff with the controller, so constructing a
            // Buff is enough to add it; callers can discard the instance.
            _onCreate();
        }
    }

    public TBL_Buff tblData
    {
        get
        {
            return m_data.tblData;
        }
    }

    public int count
    {
        get
        {
            return m_count;
        }
    }

    public int maxCount
    {
        get
        {
            return m_data.tblData.MaxCount;
        }
    }

    public int timer
    {
        get
        {
            // Reports the counter in the unit of the total duration: TotalTimeType 1 is days, 2 is
            // years, any other value is minutes.
            switch (m_data.tblData.TotalTimeType)
            {
                case 1:
                    return m_timerDay;
                case 2:
                    return m_timerYear;
                default:
                    return m_timerMinute;
            }
        }
    }

    public int cycleCount
    {
        get
        {
            return m_cycleCount;
        }
    }

    public void update(float deltaTime)
    {

    }

    /// <summary>
    /// 分钟更新
    /// </summary>
    public void onMinuteUpdate(int addMinute)
    {
        _onTimerUpdate(ref m_timerMinute, 0, addMinute);
    }

    /// <summary>
    /// 天更新
    /// </summary>
    public void onDayUpdate(int addDay)
    {
        _onTimerUpdate(ref m_timerDay, 1, addDay);
    }

    /// <summary>
    /// 年更新
    /// </summary>
    public void onYearUpdate(int addYear)
    {
        _onTimerUpdate(ref m_timerYear, 2, addYear);
    }

    /// <summary>
    /// 增加层数
    /// </summary>
    public void add(int count = 1)
    {
        // MaxCount 0 caps any positive increase at one stack, -1 means no cap, and otherwise the
        // count is clamped, e.g. max 3, count 2, add(2) gives 4, clamped to 3. A negative count
        // has no lower clamp here.
        int max = maxCount;
        m_count += count;

        if (max == 0 && count > 0)
        {
            m_count = 1;
        }
        else if (max != -1 && m_count > max)
        {
            m_count = max;
        }

        // Every stack change, up or down, re-applies the effects with the new count and restarts
        // all timers.
        _onUpgrade();
    }

    public void onRemove()
    {
        // Undoes the once-effects and scene and action flags; the controller does the index
        // cleanup.
        _reactive();
    }

    /// <summary>
    /// Advances the given counter one unit at a time so that each step can fire a cycle or trigger
    /// removal; timeType is 0 for minutes, 1 for days, 2 for years.
    /// </summary>
    void _onTimerUpdate(ref int timer, int timeType, int addCount)
    {
        TBL_Buff tbl = m_data.tblData;

        for (int i = 0; i < addCount; i++)
        {
            // Timer is a ref to this buff's counter for the unit being ticked, so cycle and
            // removal checks below see the updated value.
            timer = timer + 1;

            // For buffs timed in minutes, each step of any unit also follows m_data.isActive,
            // applying the once-effects when it turns true and releasing them when it turns false.
            if (tbl.TotalTimeType == 0)
            {
                if (m_data.isActive)
                {
                    // The first active step applies the once-effects instead of a cycle; cycles
                    // only fire on later steps.
                    if (!m_actived)
                    {
                        m_actived = true;
                        m_buffer = m_data.operateOnce(m_count);
                    }
                    else if (tbl.CycleTime > 0 && tbl.CycleTimeType == timeType && timer % tbl.CycleTime == 0)
                    {
                        // Fires when the counter is a multiple of CycleTime, e.g. CycleTime 30
                        // minutes fires at counts 30, 60, 90.
                        m_data.operateCycle(m_count);
                        m_cycleCount++;
                    }
                }
                else
                {
                    // Releases the once-effects while inactive, so the next active step re-applies
                    // them through the branch above.
                    m_actived = false;
                    if (m_buffer != null)
                    {
                        m_buffer.release();
                        m_buffer = null;
                    }
                }
            }
            else if (tbl.CycleTime > 0 && tbl.CycleTimeType == timeType && timer % tbl.CycleTime == 0)
            {
                m_data.operateCycle(m_count);
                m_cycleCount++;
            }

            // 总时间到达，移除
            if (tbl.TotalTime > 0 && tbl.TotalTimeType == timeType && timer >= tbl.TotalTime)
            {
                // Removal is immediate, and the break drops any remaining steps, e.g. TotalTime 5
                // days, counter 3, onDayUpdate(4) removes at count 5 and skips the fourth step.
                _onRemove();
                break;
            }

            // 满足移除条件，移除
            if (tbl.RemoveCondition > 0 && tbl.RemoveTimeType == timeType && m_data.isRemoved)
            {
                // RemoveCondition only enables the check; whether to remove comes from
                // m_data.isRemoved, tested only on steps of RemoveTimeType.
                _onRemove();
                break;
            }
        }
    }

    void _onCreate()
    {
        // Effects and flags are applied before registration, so the controller sees a fully active
        // buff when it notifies the character.
        _active(false);
        m_controller.onBuffCreate(this);
    }

    void _onRemove()
    {
        m_controller.onBuffRemove(this);
    }

    void _onUpgrade()
    {
        // Release then re-apply, so flag counters stay balanced and once-effects reflect the new
        // count.
        _reactive();
        _active(true);

        m_timerMinute = 0;
        m_timerDay = 0;
        m_timerYear = 0;
    }

    /// <summary>
    /// Counts, not booleans, are used for the owner's flags so several buffs can block the same
    /// thing; each increment here is matched by a decrement in _reactive.
    /// </summary>
    void _active(bool isUpdate = false)
    {
        TBL_Buff tbl = tblData;

        m_actived = m_data.isActive;
        if (m_actived)
        {
            m_buffer = m_data.operateOnce(m_count);
        }

        if (Func.IsSomeValueInMask(tbl.State, 1))
        {
            m_owner.flagData.canNotChangeScene++;
        }

        if (Func.IsSomeValueInMask(tbl.State, 2))
        {
            m_owner.flagData.canNotDoAct++;
            // Only the first buff that blocks actions cancels the booking and idles the owner, and
            // only when the owner has not entered goods.
            if (m_owner.flagData.canNotDoAct == 1 && m_owner.currentEnterGoods == null)
            {
                m_owner.cancelBook();
                m_owner.idle();
            }
        }
    }

    /// <summary>
    /// Mirrors _active: releases the once-effect entries and decrements the same flags that _active
    /// incremented.
    /// </summary>
    void _reactive()
    {
        TBL_Buff tbl = tblData;

        if (m_buffer != null)
        {
            m_buffer.release();
        }
        m_buffer = null;

        if (Func.IsSomeValueInMask(tbl.State, 1))
        {
            m_owner.flagData.canNotChangeScene--;
        }

        if (Func.IsSomeValueInMask(tbl.State, 2))
        {
            m_owner.flagData.canNotDoAct--;
        }
    }

    /// <summary>
    /// 保存
    /// </summary>
    public void xml_save(XmlTextWriter xWriter)
    {
        TBL_Buff tbl = tblData;

        // Writes timer plus all three counters; xml_load reads the three and then overrides the
        // total-time one from timer.
        xWriter.WriteStartElement("buff");
        xWriter.WriteAttributeString("id", tbl.BuffId.ToString());
        xWriter.WriteAttributeString("count", m_count.ToString());
        xWriter.WriteAttributeString("timer", timer.ToString());
        xWriter.WriteAttributeString("timerMinute", m_timerMinute.ToString());
        xWriter.WriteAttributeString("timerDay", m_timerDay.ToString());
        xWriter.WriteAttributeString("timerYear", m_timerYear.ToString());
        xWriter.WriteAttributeString("cycle", m_cycleCount.ToString());
        xWriter.WriteAttributeString("active", m_actived.ToString());
        // The 0/1 flag tells xml_load whether a nested buffer element follows.
        xWriter.WriteAttributeString("buffer", m_buffer == null ? "0" : "1");

        if (m_buffer != null)
        {
            m_buffer.save(xWriter);
        }

        xWriter.WriteEndElement();
    }

    /// <summary>
    /// 读取
    /// </summary>
    public bool xml_load(XmlReader xReader)
    {
        // Restores fields without running _active, so neither operateOnce nor the flag increments
        // run during load; effects come back only through the saved buffer.
        TBL_Buff tbl = tblData;

        m_count = System.Convert.ToInt32(xReader.GetAttribute("count"));

        // 周期、移除的计时单位可与总时间不同，各单位的计时都要读回（总时间的计时再由timer读取）
        m_timerMinute = System.Convert.ToInt32(xReader.GetAttribute("timerMinute"));
        m_timerDay = System.Convert.ToInt32(xReader.GetAttribute("timerDay"));
        m_timerYear = System.Convert.ToInt32(xReader.GetAttribute("timerYear"));
        if (tbl.TotalTimeType == 1)
        {
            m_timerDay = System.Convert.ToInt32(xReader.GetAttribute("timer"));
        }
        else if (tbl.TotalTimeType == 2)
        {
            m_timerYear = System.Convert.ToInt32(xReader.GetAttribute("timer"));
        }
        else
        {
            m_timerMinute = System.Convert.ToInt32(xReader.GetAttribute("timer"));
        }

        m_cycleCount = System.Convert.ToInt32(xReader.GetAttribute("cycle"));
        // The value was written with bool.ToString, so it reads back as True or False.
        m_actived = bool.Parse(xReader.GetAttribute("active"));

        int hasBuffer = System.Convert.ToInt32(xReader.GetAttribute("buffer"));
        if (hasBuffer == 1)
        {
            // Buffer.load moves the reader into the child elements of this buff element.
            m_buffer = Buffer.load(xReader);
        }

        return true;
    }

    /// <summary>
    /// A list of effect entries that release walks in one go; save and load write and read each
    /// entry as owner name, method name, index and value.
    /// </summary>
    public class Buffer
    {
        List<FunctionEntry> _entry = new List<FunctionEntry>();
        public Buffer()
        {

        }

        public void add(FunctionEntry buf)
        {
            _entry.Add(buf);
        }

        public void release()
        {
            foreach (FunctionEntry ent in _entry)
            {
                // Calls operate with 1 and null on each entry, then empties the list so a second
                // release does nothing.
                ent.operate(1, null);
            }

            _entry.Clear();
        }

        public void save( XmlTextWriter xWriter )
        {
            xWriter.WriteStartElement("buffer");
            xWriter.WriteAttributeString("num", _entry.Count.ToString());

            for (int i = 0; i < _entry.Count; i++)
            {
                FunctionEntry e = _entry[i];
                xWriter.WriteStartElement("entry");
                // Owner is stored by titleName; load looks it up in
                // GameWorld.Player.attributeDict, so the name must match a key there or the
                // indexer throws.
                xWriter.WriteAttributeString("owner", e.target.obj.titleName);
                xWriter.WriteAttributeString("method", e.funcData.name);
                xWriter.WriteAttributeString("idx", e.args.index.ToString());
                xWriter.WriteAttributeString("value", e.args.value.ToString());
                xWriter.WriteEndElement();
            }

            xWriter.WriteEndElement();
        }

        public static Buffer load( XmlReader xReader )
        {
            // Skips to the next element, which is the buffer element written by save, to read its
            // num attribute.
            do { xReader.Read(); } while (xReader.NodeType != XmlNodeType.Element);

            Buffer buffer = new Buffer();
            int num = int.Parse(xReader.GetAttribute("num"));

            for(int i=0; i<num; i++)
            {
                // Entries are read in the order save wrote them, one per following element.
                do { xReader.Read(); } while (xReader.NodeType != XmlNodeType.Element);

                ValueArgs args = new ValueArgs();
                args.index = int.Parse(xReader.GetAttribute("idx"));
                args.value = double.Parse(xReader.GetAttribute("value"));
                AttributeObject owner = GameWorld.Player.attributeDict[xReader.GetAttribute("owner")];

                // Each entry is rebuilt from the owner's index node, the saved method name and the
                // saved index and value.
                FunctionEntry buf = new FunctionEntry(owner.createIndexNode(), xReader.GetAttribute("method"), args);
                buffer.add(buf);

            }

            return buffer;
        }
    }
}

/// <summary>
/// BuffController
///    ◆ 管理角色身上的Buff
///       
/// </summary>
public class BuffController : ILogicObject
{
    #region 成员变量
    private Player m_character;                                             // 角色数据

    /// <summary>
    /// Kept in sync with m_buffDict and m_buffClass by _addBuff and _removeBuff; m_buffDict holds
    /// at most one buff per id because create stacks onto an existing one.
    /// </summary>
    private List<Buff> m_buffList = new List<Buff>();                       // Buff列表
    private Dictionary<int, Buff> m_buffDict = new Dictionary<int, Buff>(); // Buff Index索引列表
    /// <summary>
    /// Maps a class id to its live buffs; a key exists only while its list is non-empty, which
    /// haveBuffClass relies on.
    /// </summary>
    private Dictionary<int, List<Buff>> m_buffClass = new Dictionary<int, List<Buff>>();    // Buff 大类列表

    #region 逻辑接口
    /// <summary>
    /// Shared by all controllers through conditionDict and functionDict, filled once by the static
    /// constructor.
    /// </summary>
    public static Dictionary<string, ConditionData> _condDict;        // 属性条件描述字典
    public static Dictionary<string, FunctionData> _funcDict;         // 属性方法描述字典
    #endregion
    #endregion

    #region 成员方法
    public BuffController(Player character)
    {
        m_character = character;
    }

    public Dictionary<int, List<Buff>> buffClassDist
    {
        get
        {
            return m_buffClass;
        }
    }

    public Buff[] buffs
    {
        get
        {
            // ToArray returns a new array, so callers may iterate it while buffs are added or
            // removed.
            return m_buffList.ToArray();
        }
    }

    public bool haveBuffClass( int classId )
    {
        return m_buffClass.ContainsKey(classId);
    }

    #region Buff系统

    
    #region 逻辑接口
    public const string NAME_COND_HaveClass = "持有Buff大类";
    public const string NAME_COND_BuffCountGreaterEqual = "Buff层数大于等于";
    public const string NAME_COND_BuffCountLessEqual = "Buff层数小于等于";

    public const string NAME_FUNC_AddBuffCount = "添加Buff";
    public const string NAME_FUNC_RemoveBuffCount = "移除Buff";
    public const string NAME_FUNC_RemoveBuffClass = "移除Buff大类";

    /// <summary>
    /// Registers named conditions and functions for the logic system; each lambda casts its target
    /// to BuffController, so they expect to be called on one.
    /// </summary>
    static BuffController()
    {
        _condDict = new Dictionary<string, ConditionData>();
        _condDict.Add(NAME_COND_HaveClass, new ConditionData(NAME_COND_HaveClass, GameLogic.ValueArgs.Type.Index, new List<ArgsInputType>() { ArgsInputType.BuffClass },
            ( ILogicObject target, ValueArgs args )=>
            {
                return (target as BuffController).haveBuffClass( args.index );
            },
            "拥有[0]类Buff", false
            ));
        _condDict.Add(NAME_COND_BuffCountGreaterEqual, new ConditionData(NAME_COND_BuffCountGreaterEqual, GameLogic.ValueArgs.Type.IndexValue, new List<ArgsInputType>() { ArgsInputType.Buff, ArgsInputType.BuffCount },
            (ILogicObject target, ValueArgs args) =>
            {
                return (target as BuffController).getBuffCount(args.index) >= args.value;
            },
            "[0]Buff层数大于等于[1]", false
            ));
        _condDict.Add(NAME_COND_BuffCountLessEqual, new ConditionData(NAME_COND_BuffCountLessEqual, GameLogic.ValueArgs.Type.IndexValue, new List<ArgsInputType>() { ArgsInputType.Buff, ArgsInputType.BuffCount },
            (ILogicObject target, ValueArgs args) =>
            {
                return (target as BuffController).getBuffCount(args.index) <= args.value;
            },
            "[0]Buff层数小于等于[1]", false
            ));
        _funcDict = new Dictionary<string, FunctionData>();
        _funcDict.Add(NAME_FUNC_AddBuffCount, new FunctionData(NAME_FUNC_AddBuffCount, GameLogic.ValueArgs.Type.IndexValue, new List<ArgsInputType>() { ArgsInputType.Buff, ArgsInputType.BuffCount },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                // Uses args.index as the buff id and args.value as the stack count.
                return (target as BuffController).create(args.index, (int)args.value);
            },
            "添加[1]层[0]Buff", false
            ));

        _funcDict.Add(NAME_FUNC_RemoveBuffCount, new FunctionData(NAME_FUNC_RemoveBuffCount, GameLogic.ValueArgs.Type.IndexValueArray, new List<ArgsInputType>() { ArgsInputType.Buff, ArgsInputType.BuffLevel, ArgsInputType.BuffCount },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                // valueList[0] is the maximum level allowed to be removed and valueList[1] the
                // number of stacks, where 0 or less removes the buff entirely.
                return (target as BuffController).removeBuff(args.index, (int)args.valueList[0], (int)args.valueList[1]);
            },
            "移除[2]层[1]级[0]Buff", false
            ));

        _funcDict.Add(NAME_FUNC_RemoveBuffClass, new FunctionData(NAME_FUNC_RemoveBuffClass, GameLogic.ValueArgs.Type.IndexValueArray, new List<ArgsInputType>() { ArgsInputType.BuffClass, ArgsInputType.BuffLevel, ArgsInputType.BuffCount },
            (ILogicObject target, ValueArgs args, int count, FunctionEntry buf) =>
            {
                return (target as BuffController).removeBuffWithClass(args.index, (int)args.valueList[0], (int)args.valueList[1]);
            },
            "移除[2]层[1]级[0]类Buff", false
            ));
    }
    #endregion
    /// <summary>
    /// 清空
    /// </summary>
    public void clear()
    {
        // Empties the indexes without calling onRemove, so no effects are released and the
        // character is not notified.
        m_buffList.Clear();
        m_buffDict.Clear();
        m_buffClass.Clear();
    }

    /// <summary>
    /// 更新Buff
    /// </summary>
    /// <param name="deltaTime"></param>
    public void update( float deltaTime )
    {
        // All per-tick loops run backwards because a buff can remove itself from m_buffList during
        // its update, and removing the current index leaves unvisited lower indices in place.
        for (int i = m_buffList.Count - 1; i >= 0; i--)
        {
            m_buffList[i].update(deltaTime);
        }
    }

    /// <summary>
    /// 获取Buff数量
    /// </summary>
    /// <param name="buffId"></param>
    /// <returns></returns>
    public int getBuffCount( int buffId )
    {
        if( !m_buffDict.ContainsKey(buffId) )
        {
            return 0;
        }

        // Returns 0 for an absent buff, so the count conditions treat missing as zero stacks.
        return m_buffDict[buffId].count;
    }

    public Buff findBuff( string name )
    {
        // Linear search that returns the first buff whose table Name matches, or null.
        foreach( var buff in m_buffList)
        {
            var tblData = buff.tblData;
            if(tblData.Name == name)
            {
                return buff;
            }
        }

        return null;
    }

    /// <summary>
    /// 创建Buff
    /// </summary>
    /// <param name="buffId"></param>
    /// <param name="count"></param>
    public bool create( int buffId, int count )
    {
        // A zero or negative count, or an unknown id, creates nothing and returns false.
        if( count <= 0 )
        {
            return false;
        }

        BuffData buffData = BuffFactory.instance.getBuffData(buffId);
        if (buffData == null)
        {
            return false;
        }

        var tblData = buffData.tblData;
        if (m_buffDict.ContainsKey(buffId))             // 存在相同的Buff
        {
            // Same id: stack onto the existing buff, which re-applies its effects and resets its
            // timers.
            m_buffDict[buffId].add(count);
        }
        else if( m_buffClass.ContainsKey(tblData.ClassId) )
        {
            // 新的Buff级别低于现有Buff，直接结束
            if (tblData.Level < m_buffClass[tblData.ClassId][0].tblData.Level)
            {
                return false;
            }
            else if (tblData.Level > m_buffClass[tblData.ClassId][0].tblData.Level)
            {
                // A higher level replaces the class: every buff in it at any level up to 999999 is
                // fully removed (count -1). Equal levels coexist in the class.
                removeBuffWithClass(tblData.ClassId, 999999, -1);
            }

            new Buff(m_character, buffData, this, count);               // 创建新的Buff
        }
        else
        {
            new Buff(m_character, buffData, this, count);               // 创建新的Buff
        }

        return true;
    }

    /// <summary>
    /// Removes `count` stacks from each buff in the class with Level at most `level`; returns true
    /// only when the class ends up empty.
    /// </summary>
    public bool removeBuffWithClass( int classId, int level, int count )
    {
        if (!m_buffClass.ContainsKey(classId))
        {
            return false;
        }

        List<Buff> buffList = m_buffClass[classId];
        // Backwards because buffList is the same list object that _removeBuff removes from.
        for (int i = buffList.Count - 1; i >= 0; i--)
        {
            if (buffList[i].tblData.Level <= level)
            {
                _removeBuff(buffList[i], count);
            }
        }

        // After the last removal the class key is already gone, but this local list still reports
        // Count 0, so true is returned.
        if(buffList.Count == 0)
        {
            return true;
        }

        return false;
    }

    public bool removeBuff( int buffId, int level, int count )
    {
        if (!m_buffDict.ContainsKey(buffId))
        {
            return false;
        }

        // Buffs above the given level are left alone and false is returned.
        if (m_buffDict[buffId].tblData.Level <= level)
        {
            return _removeBuff(m_buffDict[buffId], count);
        }

        return false;
    }

    /// <summary>
    /// 分钟更新
    /// </summary>
    public void onMinuteUpdate( int addMinute )
    {
        for (int i = m_buffList.Count - 1; i >= 0; i--)
        {
            m_buffList[i].onMinuteUpdate( addMinute );
        }
    }

    /// <summary>
    /// 天更新
    /// </summary>
    public void onDayUpdate( int addDay )
    {
        for (int i = m_buffList.Count - 1; i >= 0; i--)
        {
            m_buffList[i].onDayUpdate( addDay );
        }
    }

    /// <summary>
    /// 年更新
    /// </summary>
    public void onYearUpdate( int addYear )
    {
        for (int i = m_buffList.Count - 1; i >= 0; i--)
        {
            m_buffList[i].onYearUpdate( addYear );
        }
    }

    /// <summary>
    /// Buff 大类创建
    /// </summary>
    void _onBuffClassCreate( int classId )
    {

    }

    /// <summary>
    /// Buff 大类移除
    /// </summary>
    /// <param name="classId"></param>
    void _onBuffClassRemoved(int classId)
    {

    }

    /// <summary>
    /// Buff创建事件
    /// </summary>
    /// <param name="buff"></param>
    public void onBuffCreate( Buff buff )
    {
        // Called from the Buff constructor, so the buff is indexed only after its effects are
        // active.
        _addBuff( buff );
    }

    /// <summary>
    /// Buff 移除事件
    /// </summary>
    /// <param name="buff"></param>
    public void onBuffRemove( Buff buff )
    {
        _removeBuff(buff);
    }

    void _addBuff( Buff buff )
    {
        m_buffList.Add(buff);
        // Assigns by key rather than Add, so an existing entry for the same id is replaced instead
        // of throwing.
        m_buffDict[buff.tblData.BuffId] = buff;

        if (!m_buffClass.ContainsKey(buff.tblData.ClassId))
        {
            m_buffClass[buff.tblData.ClassId] = new List<Buff>();
            _onBuffClassCreate( buff.tblData.ClassId );
        }

        m_buffClass[buff.tblData.ClassId].Add(buff);


        // The character is told only after all three indexes include the buff.
        m_character.onBuffUpdate(buff, true);
    }

    bool _removeBuff(Buff buff, int count = -1)
    {
        // Count 0 or less, or at least the current stacks, removes the buff fully, e.g. 3 stacks
        // and count 5 removes it; otherwise the stacks are reduced.
        if (count <= 0 || buff.count - count <= 0)
        {
            // Effects and flags are undone before the buff leaves the indexes and the character is
            // notified.
            buff.onRemove();

            m_buffList.Remove(buff);
            m_buffDict.Remove(buff.tblData.BuffId);

            m_buffClass[buff.tblData.ClassId].Remove(buff);
            if (m_buffClass[buff.tblData.ClassId].Count == 0)
            {
                m_buffClass.Remove( buff.tblData.ClassId );
                _onBuffClassRemoved( buff.tblData.ClassId );
            }

            m_character.onBuffUpdate(buff, false);

            return true;
        }
        else
        {
            // Partial removal goes through add, so e.g. 5 stacks minus 2 re-applies effects with 3
            // and restarts all timers; this path returns false.
            buff.add( -count );
        }

        return false;
    }

    #region 存储读取
    /// <summary>
    /// 保存
    /// </summary>
    /// <param name="xWriter"></param>
    /// <returns></returns>
    public void xml_save(XmlTextWriter xWriter)
    {
        // Saves by class so load can rebuild m_buffClass first and derive the list and id map from
        // it.
        xWriter.WriteStartElement("buffClassList");
        xWriter.WriteAttributeString("num", m_buffClass.Count.ToString());

        foreach (var classId in m_buffClass.Keys)
        {
            xWriter.WriteStartElement("class");
            xWriter.WriteAttributeString("id", classId.ToString());
            xWriter.WriteAttributeString("num", m_buffClass[classId].Count.ToString());
            foreach ( var buff in m_buffClass[classId] )
            {
                buff.xml_save(xWriter);
            }

            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();
    }

    /// <summary>
    /// 读取
    /// </summary>
    /// <param name="xReader"></param>
    /// <returns></returns>
    public bool xml_load(XmlReader xReader)
    {
        #region Buff类列表
        // Each read skips to the next element and checks its name; a mismatch returns false with
        // any class entries read so far kept.
        do { xReader.Read(); } while (xReader.NodeType != XmlNodeType.Element);
        if (xReader.Name != "buffClassList")
        {
            Debug.Log("load xml failed! :buffClassList");
            return false;
        }

        int num = System.Convert.ToInt32(xReader.GetAttribute("num"));
        for(int i=0; i<num; i++)
        {
            do { xReader.Read(); } while (xReader.NodeType != XmlNodeType.Element);
            if (xReader.Name != "class")
            {
                Debug.Log("load xml failed! : buffClassList/class");
                return false;
            }

            int classId = System.Convert.ToInt32(xReader.GetAttribute("id"));
            // Replaces any list already stored for this class id; existing list and id entries are
            // not cleared.
            m_buffClass[classId] = new List<Buff>();

            int subNum = System.Convert.ToInt32(xReader.GetAttribute("num"));
            for( int j=0; j<subNum; j++ )
            {
                do { xReader.Read(); } while (xReader.NodeType != XmlNodeType.Element);
                if (xReader.Name != "buff")
                {
                    return false;
                }

                int idx = System.Convert.ToInt32(xReader.GetAttribute("id"));
                BuffData data = BuffFactory.instance.getBuffData(idx);
                if (data == null)
                {
                    xReader.ReadSubtree().Close();      // 表中已无此Buff: 跳过它连同其效果缓存
                    continue;
                }

                // onLoad true keeps the constructor from applying effects or registering; the buff
                // is added to the indexes below.
                Buff buff = new Buff(m_character, data, this, 1, true);
                buff.xml_load(xReader);

                m_buffClass[classId].Add( buff );
            }
            // Drops a class whose buffs were all skipped, keeping the rule that class keys have
            // non-empty lists.
            if (m_buffClass[classId].Count == 0)
            {
                m_buffClass.Remove(classId);
            }
        }

        // Rebuilds the list and id map from the loaded classes; onBuffUpdate is not called for
        // loaded buffs.
        foreach( var classId in m_buffClass.Keys)
        {
            foreach(var buff in m_buffClass[classId])
            {
                m_buffList.Add(buff);
                m_buffDict[buff.tblData.BuffId] = buff;
            }
        }

        #endregion
        return true;
    }
    #endregion
    #endregion

    #region 逻辑接口
    public string titleName
    {
        get
        {
            return "Buff";
        }
    }

    public IndexNode<ILogicObject> createIndexNode()
    {
        // The node is labelled with titleName and points back to this controller.
        return new IndexNode<ILogicObject>(titleName, this);
    }

    public Dictionary<string, ConditionData> conditionDict
    {
        get
        {
            return _condDict;
        }
    }

    public Dictionary<string, FunctionData> functionDict
    {
        get
        {            
            return _funcDict;
        }
    }
    #endregion

    #endregion
}
