/*
 * Per-character counters: how often each event fired and with which result, how many locks hold
 * each action class, and two blocking counters that forbid scene changes or actions while above
 * zero.
 */
using System.Collections.Generic;

/// 角色标记性数据
public class CharacterFlagData
{
    /// 事件触发次数
    public class EventTriggerCount
    {
        public int count;
        public Dictionary<int, int> resultCount = new Dictionary<int, int>(); // 结局序号 -> 次数

        public EventTriggerCount(int count)
        {
            this.count = count;
        }
    }

    public Dictionary<string, EventTriggerCount> eventCount = new Dictionary<string, EventTriggerCount>(); // 事件id -> 触发次数
    public Dictionary<int, int> actClassLockDict = new Dictionary<int, int>(); // 被锁住的行为 -> 锁的层数
    public int canNotChangeScene; // 大于0时不能切换场景
    public int canNotDoAct;       // 大于0时不能执行行为
}
