/*
 * Serializable NPC record of home, school and company ids, age and four personality axes.
 */
using System;

/// Npc数据（存档时整体序列化）
[Serializable]
public class NpcData
{
    public int homeId;
    public int schoolId;
    public int companyId;
    public int Age;
    // MBTI 性格轴，正负表示倾向
    public int EI;
    public int SN;
    public int FT;
    public int PJ;
}
