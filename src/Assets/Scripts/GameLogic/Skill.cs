/*
 * Tracks one skill's level and experience through an AttributeLevel and turns each level's
 * configured function entries into active effects. Levels are configured in order with
 * addLevelSubData, which feeds both the level object and a parallel list indexed by level number.
 * Between onGameStart and onGameEnded, level changes swap which level's functions are active and
 * rebuild the effect list, while experience gains add to a counter. onTimeNodeChanged uses that
 * counter to apply decay and leaves a one-shot change record for the caller; xml_save and xml_load
 * persist the counter, visibility, effects and level.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using GameLogic;

public class Skill
{
    public delegate void onLevelUp(Skill sk, int oldLv, int newLv);
    public event onLevelUp onLevelUpEvent;
    public delegate void onExpAdded(Skill sk, int add);
    public event onExpAdded onExpAddedEvent;

    private int m_skillId;
    private string m_name;
    /// <summary>
    /// Starts hidden and becomes true the first time experience is added while subscribed; reset()
    /// does not clear it.
    /// </summary>
    private bool m_visible = false;
    public bool visible
    {
        get { return m_visible; }
        set { m_visible = value; }
    }
    private AttributeLevel m_level = new AttributeLevel();
    /// <summary>
    /// One entry per level, indexed by level number, so index 0 must be added first and the list
    /// must cover every level m_level can reach.
    /// </summary>
    private List<LevelSubData> m_subDataList = new List<LevelSubData>();
    private List<EffectResult> m_effectList = new List<EffectResult>();
    /// <summary>
    /// Experience gained since the last onTimeNodeChanged call; it offsets decay there.
    /// </summary>
    private int m_gatherExp;
    private SkillChangeBuffer m_changeBuffer;

    //get
    public int ID
    {
        get { return m_skillId; }
    }
    public string skillName
    {
        get { return m_name; }
    }
    public int level
    {
        get
        {
            return m_level.level;
        }
    }
    public int currentExp
    {
        get
        {
            return m_level.exp;
        }
    }
    public int nextMaxExp
    {
        get
        {
            return m_level.maxExp;
        }
    }
    public int gatherExp
    {
        get
        {
            return m_gatherExp;
        }
    }
    public int keepExp { get { return m_subDataList[m_level.level].keepExp; } }
    public AttributeLevel levelObj
    {
        get { return m_level; }
    }
    public LevelSubData subData
    {
        get
        {
            return m_subDataList[m_level.level];
        }
    }
    public List<EffectResult> effectResultList
    {
        get { return m_effectList; }
    }
    public SkillChangeBuffer changeBuffer
    {
        get
        {
            // Reading this property consumes the buffer: a second read returns null until
            // onTimeNodeChanged creates a new one.
            SkillChangeBuffer tmp = m_changeBuffer;
            m_changeBuffer = null;
            return tmp;
        }
    }

    public void init()
    {
        // The level object is registered with the logic manager before its data init runs.
        var lm = GameLogic.LogicManager.instance;
        lm.registerLogicObject(m_level);
        m_level.onLogicDataInit(lm);
    }
    public void setName(string name)
    {
        m_name = name;
        m_level.setName(name);
    }

    public void addLevelSubData(List<FunctionEntry> methods, int needExp,int keepExp,int decayExp, string desc,string icon)
    {
        // Each call adds one level, so the Nth call configures level N-1 in both m_level and
        // m_subDataList.
        m_level.addLvConfig(needExp);
        LevelSubData sb = new LevelSubData();
        sb.funcs = methods;
        sb.needExp = needExp;
        sb.keepExp = keepExp;
        sb.decayExp = decayExp;
        sb.desc = desc;
        sb.icon = icon;
        m_subDataList.Add(sb);
    }

    public void reset()
    {
        m_effectList.Clear();
        m_level.reset();
        m_gatherExp = 0;
        m_changeBuffer = null;
    }
    public void onGameStart(bool isNewGame)
    {
        // Only a new game activates the starting level's functions here; a loaded game does not.
        if (isNewGame == true)
        {
            m_subDataList[m_level.level].activate(1);
        }

        // Until these handlers are attached, level and experience changes do not reach this skill.
        m_level.onExpAddedEvent += _onExpAdded;
        m_level.onLevelChangedEvent += _onLevelChanged;
    }
    public void onGameEnded()
    {
        m_level.onLevelChangedEvent -= _onLevelChanged;
        m_level.onExpAddedEvent -= _onExpAdded;
    }


    private void _buildEffectResult(List<FunctionEntry> funcs)
    {
        m_effectList.Clear();
        if (funcs == null)
            return;
        foreach (FunctionEntry fe in funcs)
        {
            EffectResult er = new EffectResult();

            er.obj = fe.target.obj as AttributeObject;
            // Proportional case scales the target's base plus buffer value by the argument, e.g.
            // base 10, buffer 2, argument 0.5 gives value -6 and desc "-6". Every branch negates
            // the sign, and non-negative values get a "+" prefix.
            if (fe.funcData.name == "按比增加")
            {

                AttributeValue av = fe.target.obj as AttributeValue;
                er.value = -(av.baseValue + av.bufferValue) * fe.args.value;
                er.desc = er.value < 0 ? er.value.ToString() : "+" + er.value.ToString();
            }
            else if (fe.funcData.name == "级别范围临时增加")
            {

                er.value = -fe.args.value;
                // The argument's index is put in front of the signed value in the description.
                er.desc = fe.args.index.ToString() + "级范围" + (er.value < 0 ? er.value.ToString() : "+" + er.value.ToString());
            }
            else
            {

                er.value = -fe.args.value;
                er.desc = er.value < 0 ? er.value.ToString() : "+" + er.value;
            }
            m_effectList.Add(er);
        }
    }

    private void _onLevelChanged(int oldLv,int newLv)
    {
        // The old level's functions are reversed with count -1 before the new level's run with 1,
        // and the entries the new level returns become the effect list.
        m_subDataList[oldLv].activate(-1);
        _buildEffectResult(m_subDataList[newLv].activate(1));

        // Only increases raise onLevelUpEvent; decreases, such as from decay, just swap effects.
        if (newLv > oldLv && onLevelUpEvent != null)
            onLevelUpEvent(this, oldLv, newLv);
    }

    private void _onExpAdded(int add)
    {
        //become visible
        if (!m_visible)
            m_visible = true;
        
        m_gatherExp += add;
        if (onExpAddedEvent != null)
            onExpAddedEvent(this, add);
    }

    public void onTimeNodeChanged(int count)
    {
        var lv = m_subDataList[m_level.level];
        // A keepExp of zero or less disables decay for this level and also avoids dividing by
        // zero.
        if (lv.keepExp > 0)
        {
            // Integer division: each keepExp of gathered experience covers one time node, e.g.
            // count 3, gatherExp 25, keepExp 10 gives 3 - 2 = 1 decay step, so addExp is
            // -decayExp.
            int decayTime = count - m_gatherExp / lv.keepExp;
            if (decayTime > 0)
            {
                int addExp = -lv.decayExp * decayTime;
                //change level with start-point
                int lvBegin = m_level.level;
                // Level is read before and after so the buffer records any drop caused by the
                // negative experience.
                m_level.addExp(addExp);
                int lvEnd = m_level.level;
                m_changeBuffer = new SkillChangeBuffer(this, lvBegin, lvEnd, addExp);
            }
        }
        // Cleared on every call, decayed or not, so each time node is judged only on experience
        // gained since the previous one.
        m_gatherExp = 0;
    }

    //xml
    public void xml_save(XmlTextWriter xWriter)
    {
        // Writes attributes onto the element the caller has already opened, so this must run
        // before any child element is written.
        xWriter.WriteAttributeString("gatherExp", m_gatherExp.ToString());
        xWriter.WriteAttributeString("visible", m_visible.ToString());
        //effect
        xWriter.WriteStartElement("effectResult");
        xWriter.WriteAttributeString("num", m_effectList.Count.ToString());
        foreach (var ef in m_effectList)
        {
            xWriter.WriteStartElement("item");
            // Effects are stored by the target's titleName, which xml_load looks up in the logic
            // manager's object table.
            xWriter.WriteAttributeString("name", ef.obj.titleName);
            xWriter.WriteAttributeString("value", ef.value.ToString());
            xWriter.WriteAttributeString("desc", ef.desc);
            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();
        //AttributeLevel
        m_level.xml_save(xWriter);
    }
    public bool xml_load(XmlReader xReader)
    {
        m_gatherExp = Convert.ToInt32(xReader.GetAttribute("gatherExp"));
        m_visible = bool.Parse(xReader.GetAttribute("visible"));

        // Skips non-element nodes to reach the effectResult element written by xml_save.
        do
        {
            xReader.Read();
        } while (xReader.NodeType != XmlNodeType.Element);
        int num = Convert.ToInt32(xReader.GetAttribute("num"));
        var logicObjList = LogicManager.instance.logicObjectDist;
        for (int i = 0; i < num; ++i)
        {
            do
            {
                xReader.Read();
            } while (xReader.NodeType != XmlNodeType.Element);
            EffectResult ef = new EffectResult();
            ef.obj = logicObjList[xReader.GetAttribute("name")] as AttributeObject;
            ef.value = double.Parse(xReader.GetAttribute("value"));
            ef.desc = xReader.GetAttribute("desc");
            // Loaded effects are appended, so m_effectList should be emptied, e.g. by reset(),
            // before loading.
            m_effectList.Add(ef);
        }
        //AttributeLevel
        m_level.xml_load(xReader);
        return true;
    }

    //innerclass
    public class LevelSubData
    {
        public List<FunctionEntry> funcs;
        public int needExp;
        public int keepExp;
        public int decayExp;
        public string desc;
        public string icon;
        /// <summary>
        /// Runs every function entry with the given count, keeping the copies that operate fills
        /// with funcData; returns null rather than an empty list when none are kept, which
        /// _buildEffectResult treats as no effects.
        /// </summary>
        public List<FunctionEntry> activate(int count = 1)
        {
            List<FunctionEntry> tmpList = null;
            foreach (FunctionEntry fe in funcs)
            {
                FunctionEntry t_fe = new FunctionEntry();
                fe.operate(count, t_fe);
                if (t_fe.funcData != null)
                {
                    if (tmpList == null)
                    {
                        tmpList = new List<FunctionEntry>();
                    }
                    tmpList.Add(t_fe);
                }
            }
            return tmpList;
        }
    }

    /// <summary>
    /// Record of one decay: level before and after and the negative experience applied.
    /// </summary>
    public class SkillChangeBuffer
    {
        public Skill skill;
        public int oldLv;
        public int newLv;
        public int addExp;
        public SkillChangeBuffer(Skill sk, int oldLv, int newLv,int addExp)
        {
            this.skill = sk;
            this.oldLv = oldLv;
            this.newLv = newLv;
            this.addExp = addExp;
        }
    }

    /// <summary>
    /// One displayed effect: target object, signed value and its display text.
    /// </summary>
    public class EffectResult
    {
        public AttributeObject obj;
        public double value;
        public string desc;
    }
}
