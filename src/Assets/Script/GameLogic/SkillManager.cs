using System.Collections.Generic;
using GameLogic;

/// <summary>
/// 角色技能管理类,暂定为每个角色一个实例
/// </summary>
public class SkillManager
{
    public bool visible
    {
        get { return m_visible; }
    }
    public Dictionary<string, Skill> skillDict
    {
        get { return m_skillDict;}
    }

    private bool m_visible = false; //技能栏是否可见
    private Dictionary<string, Skill> m_skillDict = new Dictionary<string, Skill>(); //技能名词典
    private Dictionary<int, Skill> m_skillIdxDict = new Dictionary<int, Skill>();//技能id词典
    private Dictionary<string, bool> m_skillVisible = new Dictionary<string, bool>(); //技能显示词典

    /// <summary>
    /// 初始化技能管理器,将技能和技能等级绑定,(暂时有个变量辅助Id)
    /// </summary>
    /// <returns></returns>
    public bool init()
    {
        var tbls = TableDataManager<TBL_Skill>.instance.getTbls();//从TableDate表读取技能表
        if (tbls == null)
        {
            return false;
        }

        foreach (TBL_Skill tbl in tbls.Values)//遍历数据表,生成技能和词典
        {
            // Several table rows can share a Name and each row adds one level to the same Skill.
            // Only the first row's SkillId is put into the id dictionary, so getSkill(int) finds a
            // skill only by that id.
            if (!m_skillDict.ContainsKey(tbl.Name))
            {
                m_skillDict[tbl.Name] = new Skill();
                m_skillDict[tbl.Name].setName(tbl.Name);
                m_skillIdxDict[tbl.SkillId] = m_skillDict[tbl.Name];
            }

            var sk = m_skillDict[tbl.Name];
            List<FunctionEntry> metList = new List<FunctionEntry>();
            // Slots whose type is 0 or less are skipped, so metList can be empty for a level.
            if (tbl.ReviseType1 > 0) { _addMethodEntry(ref metList, tbl.ReviseType1, tbl.ReviseMode1, tbl.ReviseDesc1); }      
            if (tbl.ReviseType2 > 0) { _addMethodEntry(ref metList, tbl.ReviseType2, tbl.ReviseMode2, tbl.ReviseDesc2); }      
            if (tbl.ReviseType3 > 0) { _addMethodEntry(ref metList, tbl.ReviseType3, tbl.ReviseMode3, tbl.ReviseDesc3); }

            // Levels are added in the order the table yields its rows.
            sk.addLevelSubData(metList, tbl.Exp, tbl.KeepExp, tbl.DecayExp, tbl.Desc, tbl.Icon);//因为使用了表而不是config文件所以加载一次传一次(若变为config文件后这个函数远部分应通过读取文件得到)
        }

        // Skills are initialised only after every row has been read, so each skill sees all of its
        // levels.
        foreach (Skill sk in m_skillDict.Values)//逐一初始化技能类
        {
            sk.init();
            sk.reset();
        }
        return true;
    }

    /// <summary>
    /// 重设技能栏(所有技能从0开始)
    /// </summary>
    public void reset()
    {
        m_visible = false;
        foreach (Skill sk in m_skillDict.Values)
        {
            sk.reset();
        }
    }

    /// <summary>
    /// 通过Id获取指定技能
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public Skill getSkill(int idx)
    {
        if (!m_skillIdxDict.ContainsKey(idx)) { return null; }
        return m_skillIdxDict[idx];
    }

    /// <summary>
    /// 通过名词典获取指定技能
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public Skill getSkill(string name)
    {
        if (!m_skillDict.ContainsKey(name)) { return null; }
        return m_skillDict[name];
    }

    /// <summary>
    /// 游戏开始调用,通知各技能并添加监听器
    /// </summary>
    /// <param name="isNewGame"></param>
    public void onGameStart(bool isNewGame)
    {
        foreach (Skill sk in m_skillDict.Values)
        {
            sk.onGameStart(isNewGame);
            // Each call adds another subscription. Calls must alternate with onGameEnded, or the
            // player receives each event more than once.
            sk.onLevelUpEvent += _onSkillLevelUp;//逐一添加技能升级监听器
            sk.onExpAddedEvent += _onSkillExpAdded;//逐一添加技能经验添加监听器
        }
    }

    /// <summary>
    /// 游戏结束时调用,对技能进行相应操作,之后删除监听器
    /// </summary>
    public void onGameEnded()
    {
        foreach (Skill sk in m_skillDict.Values)
        {
            // The handlers are removed before the skill's own onGameEnded runs, so anything that
            // skill raises while ending does not reach the player.
            sk.onExpAddedEvent -= _onSkillExpAdded;//逐一删除技能经验添加监听器
            sk.onLevelUpEvent -= _onSkillLevelUp;//逐一删除技能升级添加监听器
            sk.onGameEnded();
        }
    }

    /// <summary>
    /// 经过时间接电调用
    /// </summary>
    /// <param name="count"></param>
    public void onTimeNodeChanged(int count)
    {
        foreach (Skill sk in m_skillDict.Values)
        {
            sk.onTimeNodeChanged(count);
        }
    }

    /// <summary>
    /// 技能升级时调用,调用Player的技能升级函数(传入旧等级和新等级)
    /// </summary>
    /// <param name="sk"></param>
    /// <param name="oldLv"></param>
    /// <param name="newLv"></param>
    void _onSkillLevelUp(Skill sk, int oldLv, int newLv)
    {
        var player = GameWorld.Player;
        player._onSkillLevelUpgraded(sk, oldLv, newLv);
    }

    /// <summary>
    /// 技能经验添加时调用,相应修改visible,并调用Player的技能经验添加函数(传入增加经验)
    /// </summary>
    /// <param name="sk"></param>
    /// <param name="add"></param>
    void _onSkillExpAdded(Skill sk, int add)
    {
        // Once a skill gains experience, the bar stays visible until reset or a load sets it
        // again.
        if (!m_visible) { m_visible = true; }

        var player = GameWorld.Player;
        player._onSkillExpAdded(sk, add);
    }

    /// <summary>
    /// (data传入Skill_level.xlsx和Skill_levelValue.xlsx的值后调用,无返回,一般用作初始化调用)
    /// 添加修改 metList(修改方法的列表),objEnum(修改的对象)和信息,methodEnum(修改的方法列表的索引,
    /// 具体代码见LogicObjectMethodEnum.getMethodNameByEnum)和信息,args(修改的值)
    /// </summary>
    /// <param name="metList"></param>
    /// <param name="objEnum"></param>
    /// <param name="methodEnum"></param>
    /// <param name="args"></param>
    private void _addMethodEntry(ref List<GameLogic.FunctionEntry> metList, int objEnum, int methodEnum, string args)
    {
        // A player must already exist when init runs, because every revise entry is resolved
        // against its attributes.
        var player = GameWorldManager.instance.player;
        var obj = player.getAttributeByEnum(objEnum);//获取修改的对象

        var methodName = LogicObjectMethodEnum.getMethodNameByEnum(obj, methodEnum);//获取具体修改的方法
        metList.Add(GameLogic.LogicManager.buildFunctionEntry(obj.titleName, methodName, args));//将该技能的修改函数添加进修改方法列表
    }

    /// <summary>
    /// (存储player技能)
    /// </summary>
    /// <param name="xWriter"></param>
    public void xml_save(System.Xml.XmlTextWriter xWriter)
    {
        xWriter.WriteStartElement("skillList");
        xWriter.WriteAttributeString("visible", m_visible.ToString());
        // xml_load reads exactly this many skill elements, so the count must match the elements
        // written.
        xWriter.WriteAttributeString("num", m_skillDict.Count.ToString());
        foreach (var sk in m_skillDict.Values)
        {
            xWriter.WriteStartElement("skill");
            xWriter.WriteAttributeString("name",sk.skillName);
            sk.xml_save(xWriter);
            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();
    }

    /// <summary>
    /// (加载player技能信息(等级和经验等))
    /// </summary>
    /// <param name="xReader"></param>
    /// <returns></returns>
    public bool xml_load(System.Xml.XmlReader xReader)
    {
        // The reader must be positioned before the skillList element, because at least one Read
        // happens before the check.
        do
        {
            xReader.Read();
        } while (xReader.NodeType != System.Xml.XmlNodeType.Element);
        // A missing or malformed attribute throws here instead of returning false.
        m_visible = bool.Parse(xReader.GetAttribute("visible"));
        var num = int.Parse(xReader.GetAttribute("num"));
        for (int i = 0; i < num; ++i)
        {
            // Skills that have no saved element keep the state they had before loading.
            do
            {
                xReader.Read();
            } while (xReader.NodeType != System.Xml.XmlNodeType.Element);
            Skill sk;
            // The fallback avoids passing null, which Dictionary rejects with an exception.
            if (m_skillDict.TryGetValue(xReader.GetAttribute("name") ?? string.Empty, out sk))
                sk.xml_load(xReader);
            else
                xReader.ReadSubtree().Close();      // 技能表中已无此技能: 跳过它的存档
        }
        return true;
    }
}
