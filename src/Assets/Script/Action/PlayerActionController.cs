/*
 * Runs a player's current act on top of the base controller. Starting an act applies its start
 * effect and reaction, turns on its zeal attribute, subscribes to that attribute's grade changes
 * and buffers its comma-separated keywords. Each update adds game time to a timer and runs one
 * cycle per elapsed act frequency: three break checks, then cycle effects, zeal revision and
 * reaction speech. Ending an act applies the end effects only on a normal finish, then unhooks the
 * zeal attribute. m_isSaid limits speech within an act until a zeal grade change may clear it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerActionController : ActionController
{
  // --- field
  private Player m_character;
  private float m_updateTimer;
  /// <summary>
  /// Set once a cycle reaction or zeal line has been spoken; while it is set, the cycle speech
  /// chance is zero and type 0 zeal lines are skipped.
  /// </summary>
  private bool m_isSaid;

  /// <summary>
  /// Keywords of the current act, filled in _onStart and passed to the reaction text lookup.
  /// </summary>
  private List<string> _keywordBuf = new List<string>();

  // --- public methods
  public PlayerActionController(Player character)
  {
    m_character = character;
  }

  // --- virtual methods
  protected override Character character
  {
    get
    {
      return m_character;
    }
  }

  protected override void _onUpdate(float gameDeltaTime)
  {
    _updateActAndReact(gameDeltaTime);
  }

  protected override void _onStart()
  {
    var data = m_currentAct.data;

    m_character.AttributeRevise(data.StartEffect, 1);
    m_character.reaction(data.StartReAction, GameWorldManager.instance.system.react_actSayChance);

    _keywordBuf.Clear();
    // Zeal setup runs only when the act names a zeal attribute, and keywords are buffered only
    // then, so with Zeal 0 the buffer stays empty.
    if (data.Zeal != 0)
    {
      var az = m_character.getAttributeByEnum(data.Zeal) as AttributeZeal;
      az.active = true;
      az.onGradeChangedEvent += _onZealChanged;

      if (data.KeyWord != string.Empty)
        _keywordBuf.AddRange(data.KeyWord.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
    }
  }

  protected override void _onEnd(InterruptType type)
  {
    var data = m_currentAct.data;
    // End effects and the end zeal line run only when the act finished normally; forced stops skip
    // them but still unhook the zeal attribute below.
    if (type == InterruptType.ActEnd)
    {
      m_character.AttributeRevise(data.EndEffect, 1);
      _zealReact(data.KeyWord, m_character.getAttributeByEnum(data.Zeal) as AttributeZeal, 1);
      m_character.reaction(data.EndReAction, GameWorldManager.instance.system.react_actSayChance);
    }

    if (data.Zeal != 0)
    {
      var az = m_character.getAttributeByEnum(data.Zeal) as AttributeZeal;
      // This matches the += in _onStart, so a finished act no longer resets m_isSaid.
      az.onGradeChangedEvent -= _onZealChanged;
      az.active = false;
    }
  }

  protected override void _onClear()
  {
    m_updateTimer = 0;
    m_isSaid = false;
  }



  // --- private method
  private bool _updateActAndReact(float gameDeltaTime)
  {
    if (m_currentAct == null) return false;
    // A failed act condition force-stops the act before any timer work.
    if (!m_character.CheckCondition(m_currentAct.data.ConId))
    {
      stopAction(InterruptType.Compel);
      return false;
    }

    var r = GameWorldManager.instance;
    m_updateTimer += gameDeltaTime;
    if (m_updateTimer >= actFrequency)
    {
      // Runs every cycle that has elapsed: a timer of 2.5 with frequency 1 runs 2 cycles and
      // leaves 0.5 for the next update.
      int updateCount = (int)(m_updateTimer / actFrequency);
      for (int i = 0; i < updateCount; ++i)
      {
        // 判断打断条件
        if (m_currentAct.data.BreakConId1 != 0)
        {
          // Break conditions are checked in order 1, 2, 3, and id 0 means unused; the first one
          // that holds fires its reaction and effect, then force-stops the act.
          if (m_character.CheckCondition(m_currentAct.data.BreakConId1))
          {
            m_character.reaction(m_currentAct.data.BreakReAction1);
            m_character.AttributeRevise(m_currentAct.data.BreakEffect1);
            stopAction(InterruptType.Compel);
            return false;
          }
        }

        if (m_currentAct.data.BreakConId2 != 0)
        {
          if (m_character.CheckCondition(m_currentAct.data.BreakConId2))
          {
            m_character.reaction(m_currentAct.data.BreakReAction2);
            m_character.AttributeRevise(m_currentAct.data.BreakEffect2);
            stopAction(InterruptType.Compel);
            return false;
          }
        }

        if (m_currentAct.data.BreakConId3 != 0)
        {
          if (m_character.CheckCondition(m_currentAct.data.BreakConId3))
          {
            m_character.reaction(m_currentAct.data.BreakReAction3);
            m_character.AttributeRevise(m_currentAct.data.BreakEffect3);
            stopAction(InterruptType.Compel);
            return false;
          }
        }

        _onAct(m_currentAct);
        // _onAct or a reaction may end the act, so it is checked again before the act is used
        // further.
        if (m_currentAct == null) return false;
        if (m_character.reaction(m_currentAct.data.MBTIEffect, m_isSaid ? 0 : r.system.react_actCycleSayChance))
          m_isSaid = true;
        if (m_currentAct == null) return false;
      }
      // Only whole cycles are subtracted, so the fractional remainder carries over.
      m_updateTimer -= updateCount * actFrequency;
    }
    return true;
  }

  private void _onAct(Action act)
  {
    int[] effectIds = { act.data.CycleEffect1, act.data.CycleEffect2 };
    foreach (int effectId in effectIds)
      m_character.AttributeRevise(effectId);

    var zeal = act.data.Zeal;
    var az = m_character.getAttributeByEnum(zeal) as AttributeZeal;
    _zealRevise(zeal, az);
    _zealReact(act.data.KeyWord, az);
  }

  private void _onZealChanged(int oldGrade, int newGrade)
  {
    // Integer Random.Range excludes its upper bound, so results 0 or 1 out of 0..2 give a
    // two-in-three chance to allow speech again.
    if (Random.Range(0, 3) < 2)
      m_isSaid = false;
  }

  private void _zealReact(string keyWord, AttributeZeal az, int type = 0)
  {
    if (keyWord == string.Empty) return;
    // Type 0 is the per-cycle line and respects m_isSaid; the end-of-act call passes 1 and ignores
    // it.
    if (type == 0 && m_isSaid) return;

    float chance = Func.RandomNumberRange(0, 99);
    if (type == 0)
    {
      if (chance <= GameWorldManager.instance.system.react_actCycleSayChance)
      {
        m_isSaid = true;
        m_character.say(ZealTblDataManager.instance.getReactionText(az.grade, _keywordBuf, type));
      }
    }
    else
    {
      // The end-of-act line uses ten times the cycle chance and the zeal's maxGrade instead of its
      // current grade.
      if (chance <= (GameWorldManager.instance.system.react_actCycleSayChance * 10f))
        m_character.say(ZealTblDataManager.instance.getReactionText(az.maxGrade, _keywordBuf, type));
    }
  }

  private void _zealRevise(int zealId, AttributeZeal az)
  {
    if (zealId == 0 || az == null) return;

    var zealData = ZealTblDataManager.instance.getReviseData(zealId, az.grade);
    // Each gain from the grade's revise data is applied only while the matching cost value is not
    // negative.
    if (m_character.info.AmusementCost.value >= 0)
      m_character.info.Amusement.addValue(zealData.Amusement);
    if (m_character.info.FeelingCost.value >= 0)
      m_character.info.Feeling.addValue(zealData.Feeling);
  }
}
