/*
 * A StageManager that starts up the scene editor. Awake stores it as the static instance, which
 * stays null until then; Start runs init, and Update forwards the frame time to update. _onInit
 * sets the data paths, loads the prefab part list and the item table, and finds the Player and the
 * GameSceneManager among its children. If either of them is missing, it logs an error and returns
 * false. It also records a camera size and finally has the scene manager load the editor data.
 */
using UnityEngine;

public class SceneEditor : StageManager
{
  // --- static
  private static SceneEditor m_instance;

  // --- field
  private Vector2 m_camSize;
  private Player m_player;
  private GameSceneManager m_sceneManager;

  public override string sName
  {
    get
    {
      return "SceneEditor";
    }
  }

  public Player player
  {
    get
    {
      return m_player;
    }
  }

  public Vector2 camSize { get { return m_camSize; } }
  public GameSceneManager sceneManager { get { return m_sceneManager; } }

  public static SceneEditor instance
  {
    get
    {
      return m_instance;
    }
  }

  // --- system method
  private void Awake()
  {
    m_instance = this;
  }

  private void Start()
  {
    init();
  }

  private void Update()
  {
    update(Time.deltaTime);
  }

  // --- virtual methods
  protected override bool _onInit()
  {
    DataPathManager.init();
    DataPathManager.sceneData = DataPathManager.saveData; // 编辑器导出的场景文件存放在存档目录
    PrefabFactory.instance.load();
    TableDataManager<TBL_Item>.instance.load(DataPathManager.tbls + "Item.tbl", MainGame.Language.Null);

    m_player = gameObject.GetComponentInChildren<Player>();
    if (m_player == null)
    {
      UnityEngine.Debug.LogError("Not found player!!!");
      return false;
    }

    // 初始化相机
    Camera cam = Camera.main;
    Vector2 sSize;
    sSize = new Vector2();
    sSize.x = Screen.width;
    sSize.y = Screen.height;
    // The screen's pixel size is passed to ScreenToWorldPoint as a screen point, and the resulting
    // world point is stored as camSize.
    m_camSize = cam.ScreenToWorldPoint(sSize);

    m_sceneManager = gameObject.GetComponentInChildren<GameSceneManager>();
    if (m_sceneManager == null)
    {
      UnityEngine.Debug.LogError("Not found GameSceneManager!!!");
      return false;
    }
    // This runs only after the player and the scene manager have both been found.
    m_sceneManager.loadUnityEditorData();

    return true;
  }

  protected override void _onRelease()
  {
  }

  protected override void _onUpdate(float deltaTime)
  {
  }

  protected override void _onPause()
  {
  }

  protected override void _onResume()
  {
  }

  protected override void _onQuit()
  {
  }
}
