/// 行为控制器：角色当前行为的开始、按周期更新和结束
public abstract class ActionController
{
  public enum InterruptType
  {
    System,     // 系统（重置、切换场景）
    ActEnd,     // 主动结束
    ActStop,    // 停止
    Compel,     // 强制中断
    GoodsUseUp, // 物品用完或损坏
  }

  public delegate void onActionStartDelegate(Action act);
  public delegate void onActionEndedDelegate(Action act, InterruptType type);

  // --- field
  protected Action m_currentAct;
  protected float actFrequency = 60f; // 行为周期（游戏时间，秒）

  private bool m_locked;
  private event onActionStartDelegate _onActionStartEvent;
  private event onActionEndedDelegate _onActionEndedEvent;

  // --- acessor
  public Action currentAct
  {
    get
    {
      return m_currentAct;
    }
  }

  /// 锁定时行为不更新（切换场景的幕布期间）
  public bool locked
  {
    get
    {
      return m_locked;
    }
    set
    {
      m_locked = value;
    }
  }

  // --- public methods
  public void registerActionStartEvent(onActionStartDelegate del)
  {
    _onActionStartEvent += del;
  }

  public void registerActionEndedEvent(onActionEndedDelegate del)
  {
    _onActionEndedEvent += del;
  }

  /// 开始行为；force为真时不再检查角色能否执行
  public bool doAction(Action act, bool force = false)
  {
    // Unless forced, a refused action returns false and leaves the current action and every hook
    // untouched.
    if (!force && !character.canAct(act))
      return false;

    // Any action still current is replaced without _onEnd or the ended event, so call stopAction
    // first when those must run; the new action is set before the hooks, which run as _onClear,
    // _onStart, the start listeners, then the manager part's onActionStart.
    m_currentAct = act;
    _onClear();
    _onStart();
    if (_onActionStartEvent != null)
      _onActionStartEvent(act);
    act.managerPart.onActionStart(act, character);
    return true;
  }

  /// 结束当前行为；leaveGoods为真时角色离开所在物件
  public void stopAction(InterruptType type, bool leaveGoods = true)
  {
    // With no current action only the leaving can happen; no hooks or events run.
    if (m_currentAct == null)
    {
      if (leaveGoods)
        character.leaveGoods();
      return;
    }

    Action act = m_currentAct;
    // _onEnd still sees the action as current; it is cleared before the manager part and the
    // listeners are told, so they read currentAct as null.
    _onEnd(type);
    m_currentAct = null;
    act.managerPart.onActionStop(act, character, type);
    if (_onActionEndedEvent != null)
      _onActionEndedEvent(act, type);
    if (leaveGoods)
      character.leaveGoods();
  }

  public void update(float gameDeltaTime)
  {
    // Time that passes while locked or idle is dropped, not saved for later.
    if (m_locked || m_currentAct == null)
      return;
    _onUpdate(gameDeltaTime);
  }

  // --- virtual methods
  protected abstract Character character { get; }
  protected virtual void _onUpdate(float gameDeltaTime) { }
  protected virtual void _onStart() { }
  protected virtual void _onEnd(InterruptType type) { }
  protected virtual void _onClear() { }
}
