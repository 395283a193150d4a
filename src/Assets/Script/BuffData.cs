/*
 * Builds, from one buff table row, up to two one-time and up to two cyclic function entries, each
 * aimed at a player attribute picked by a revise type and a method picked by a revise mode.
 * operateOnce and operateCycle run their list with a count and gather every entry that produced
 * funcData into a Buffer. Activation and removal are checked against the player each time they are
 * read, never cached. The constructor reads GameWorld.Player, so the player must exist before any
 * BuffData is built.
 */
using System;
using System.Collections.Generic;
using GameLogic;

public class BuffData
{
    private TBL_Buff _tblData;

    public BuffData( TBL_Buff tbl )
    {
        _tblData = tbl;

        // A type of zero or less leaves this slot empty, so a row may yield zero, one or two
        // entries per list.
        if (tbl.T_ReviseType1 > 0)
        {
            AttributeObject attrObj = GameWorld.Player.getAttributeByEnum(tbl.T_ReviseType1);
            string mName = LogicObjectMethodEnum.getMethodNameByEnum(attrObj, tbl.T_ReviseMode1);

            // The T_ slots feed the one-time list, while the C_ slots below feed the cyclic list.
            methods_Once.Add(LogicManager.buildFunctionEntry(attrObj.titleName, mName, tbl.T_ReviseDesc1));
        }

        if (tbl.T_ReviseType2 > 0)
        {
            AttributeObject attrObj = GameWorld.Player.getAttributeByEnum(tbl.T_ReviseType2);
            string mName = LogicObjectMethodEnum.getMethodNameByEnum(attrObj, tbl.T_ReviseMode2);

            methods_Once.Add(LogicManager.buildFunctionEntry(attrObj.titleName, mName, tbl.T_ReviseDesc2));
        }

        if(tbl.C_ReviseType1 > 0)
        {
            AttributeObject attrObj = GameWorld.Player.getAttributeByEnum(tbl.C_ReviseType1);
            string mName = LogicObjectMethodEnum.getMethodNameByEnum(attrObj, tbl.C_ReviseMode1);

            methods_Cycle.Add(LogicManager.buildFunctionEntry(attrObj.titleName, mName, tbl.C_ReviseDesc1));
        }

        if (tbl.C_ReviseType2 > 0)
        {
            AttributeObject attrObj = GameWorld.Player.getAttributeByEnum(tbl.C_ReviseType2);
            string mName = LogicObjectMethodEnum.getMethodNameByEnum(attrObj, tbl.C_ReviseMode2);

            methods_Cycle.Add(LogicManager.buildFunctionEntry(attrObj.titleName, mName, tbl.C_ReviseDesc2));
        }
    }

    public TBL_Buff tblData
    {
        get
        {
            return _tblData;
        }
    }

    private ConditionSet conditionSet_Active;
    private ConditionSet conditionSet_Remove;

    private List<FunctionEntry> methods_Once = new List<FunctionEntry>();
    private List<FunctionEntry> methods_Cycle = new List<FunctionEntry>();

    public bool isActive
    {
        get
        {
            // Both checks use the same player call and differ only in the table field and the
            // second argument (0 here, 1 for removal).
            return GameWorld.Player.CheckCondition(_tblData.BuffCondition, 0);
        }
    }

    public bool isRemoved
    {
        get
        {
            return GameWorld.Player.CheckCondition(_tblData.RemoveCondition, 1);
        }
    }

    public Buff.Buffer operateOnce( int count = 1 )
    {
        Buff.Buffer buffer = null;

        for (int i = 0; i < methods_Once.Count; i++)
        {
            // Each call gets a fresh entry for operate to fill, and a null funcData afterwards
            // means that method produced nothing.
            FunctionEntry ent = new FunctionEntry();
            methods_Once[i].operate(count, ent);

            if (ent.funcData != null)
            {
                // The buffer is made only on the first hit, so the caller gets null, not an empty
                // buffer, when no method produced data.
                if (buffer == null)
                {
                    buffer = new Buff.Buffer();
                }

                buffer.add(ent);
            }
        }

        return buffer;
    }

    /// <summary>
    /// Same loop as operateOnce, but over the cyclic entries.
    /// </summary>
    public Buff.Buffer operateCycle( int count = 1 )
    {
        Buff.Buffer buffer = null;

        for (int i = 0; i < methods_Cycle.Count; i++)
        {
            FunctionEntry ent = new FunctionEntry();
            methods_Cycle[i].operate(count, ent);

            if (ent.funcData != null)
            {
                if (buffer == null)
                {
                    buffer = new Buff.Buffer();
                }

                buffer.add(ent);
            }
        }

        return buffer;
    }
}
