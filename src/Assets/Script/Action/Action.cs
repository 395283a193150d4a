/// 行为：一条行为表数据，以及提供它的物件（manager）和它所属的物件（owner）
public class Action
{
  // --- field
  private TBL_Action m_data;
  /// <summary>
  /// ActionController calls onActionStart and onActionStop on this part; ownerPart is only stored
  /// and returned in this class.
  /// </summary>
  private Part m_managerPart;
  private Part m_ownerPart;

  // --- public methods
  public Action(TBL_Action data, Part managerPart, Part ownerPart)
  {
    m_data = data;
    m_managerPart = managerPart;
    m_ownerPart = ownerPart;
  }

  // --- acessor
  public TBL_Action data
  {
    get
    {
      return m_data;
    }
  }

  public Part managerPart
  {
    get
    {
      return m_managerPart;
    }
  }

  public Part ownerPart
  {
    get
    {
      return m_ownerPart;
    }
  }
}
