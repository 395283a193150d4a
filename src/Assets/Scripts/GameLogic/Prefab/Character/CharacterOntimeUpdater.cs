/*
 * Applies the HumanRealTimeUpdater table rules to one player on a minute counter: init loads every
 * table row and resets the counter, and each minute passed to onMinuteUpdate advances it and
 * applies any rule whose period divides it and whose condition holds. The other time callbacks and
 * update do nothing.
 */
using System.Collections.Generic;

/// <summary>
/// 角色定时更新：按 HumanRealTimeUpdater 表，每隔 CheckFrequency 分钟检测条件，满足时执行效果并添加Buff
/// </summary>
public class CharacterOntimeUpdater
{
    private Player m_character;
    private List<TBL_HumanRealTimeUpdater> m_updaterList = new List<TBL_HumanRealTimeUpdater>();
    private int m_timerMinute;

    public CharacterOntimeUpdater(Player character)
    {
        m_character = character;
    }

    public void init()
    {
        m_updaterList.Clear();
        m_updaterList.AddRange(TableDataManager<TBL_HumanRealTimeUpdater>.instance.getTbls().Values);
        m_timerMinute = 0;
    }

    public void update(float gameDeltaTime)
    {
    }

    public void onYearUpdate(int addYear)
    {
    }

    public void onSeasonUpdate(int addSeason)
    {
    }

    public void onDayUpdate(int addDay)
    {
    }

    public void onHourUpdate(int addHour)
    {
    }

    public void onMinuteUpdate(int addMinute)
    {
        // Minutes are stepped one at a time, so a jump crosses every period boundary; from zero, a
        // rule with CheckFrequency 15 is checked twice over 30 minutes. A CheckFrequency of zero
        // or less never fires and is never used as a divisor.
        for (int i = 0; i < addMinute; i++)
        {
            m_timerMinute++;

            foreach (TBL_HumanRealTimeUpdater tbl in m_updaterList)
            {
                if (tbl.CheckFrequency > 0 && m_timerMinute % tbl.CheckFrequency == 0 && m_character.CheckCondition(tbl.ConId))
                {
                    m_character.AttributeRevise(tbl.Effect);
                    if (tbl.BuffId > 0)
                    {
                        m_character.addBuff(tbl.BuffId, tbl.BuffCount);
                    }
                }
            }
        }
    }
}
