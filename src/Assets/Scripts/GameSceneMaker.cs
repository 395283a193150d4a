/*
 * Sets up a standalone scene-editing session in which one GameScene is loaded from local data,
 * built, saved back to disk and then viewed through the main camera. Awake loads the tables and
 * prefabs, creates the world manager, player and path viewer, measures the camera and hooks up
 * touch callbacks; Start builds the scene. Each frame the two inspector toggles decide the mode.
 * When player is true, the player moves on click or touch and the camera follows it. When it is
 * false, the player is halted and screen drags pan the camera. Every camera position passes
 * through revisePosWithCamera so the view stays inside the scene bounds.
 */
using UnityEngine;

public class GameSceneMaker : MonoBehaviour {


    /// <summary>
    /// Inspector toggle, read every frame. When true, the player is active, reacts to clicks and
    /// drives the camera. When false, drag panning is enabled instead.
    /// </summary>
    public bool player;
    public bool showPaths; //显示路径

    /// <summary>
    /// Last value of player that _updateVisible acted on, so the halt or camera tween happens only
    /// on the frame the toggle changes; it starts true.
    /// </summary>
    private bool m_visibleFlag = true;

    private string gameWorldManagerPath = "Prefabs/Modules/GameWorldManager";
    private string playerPath = "Prefabs/Character/Player";
    private string pathsViewerPath = "Prefabs/Tools/PathsViewer";
    private Player m_player;
    private PathsViewer m_pathsViewer;
    private GameScene m_scene;
    private TouchEventManager m_touchEventManager;

    /// <summary>
    /// World-space point of the screen's top-right corner. revisePosWithCamera uses its x and y as
    /// the margin the camera centre must keep from each map edge.
    /// </summary>
    private Vector2 m_camSize;

    private Vector3 m_screenTouchDownPos;

    /// <summary>
    /// Timed camera move state: m_camMoveTotalTime above zero means a move is running, and
    /// m_camMoveTimer counts the seconds elapsed since moveCamera started it.
    /// </summary>
    private float m_camMoveTimer;
    private float m_camMoveTotalTime;
    private Vector3 m_camMoveDest;
    private Vector3 m_camOldPos;


	/// <summary>
	/// Order matters: the table paths are built from DataPathManager.tbls, so init must run first,
	/// and SceneMakerMode is set before gwm.init() with the player already parented under the world
	/// manager.
	/// </summary>
	void Awake () {
        //很重要的一个初始化，直接加载本地数据，而不是数据库数据。
        DataPathManager.init();
        PrefabFactory.instance.load();
        TableDataManager<TBL_Item>.instance.load(DataPathManager.tbls + "Item.tbl", MainGame.Language.Null);
        TableDataManager<TBL_HumanRealTimeUpdater>.instance.load(DataPathManager.tbls + "HumanRealTimeUpdater.tbl", MainGame.Language.Null);

        //游戏世界管理器.
        GameWorldManager gwm = GameObject.Instantiate<GameWorldManager>(Resources.Load<GameWorldManager>(gameWorldManagerPath));
        m_player = GameObject.Instantiate<Player>(Resources.Load<Player>(playerPath));
        m_player.name = "Player";
        m_player.transform.parent = gwm.transform;

        gwm.SceneMakerMode = true;
        gwm.init();

        m_pathsViewer = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(pathsViewerPath)).GetComponent<PathsViewer>();

        m_scene = GetComponent<GameScene>();

        //计算SceneSize
        Vector2 screenSize = new Vector2();
        Camera cam = Camera.main;
        screenSize.x = Screen.width;
        screenSize.y = Screen.height;
        m_camSize = cam.ScreenToWorldPoint(screenSize);//实际上应该是half size.

        //---------------------------------
        //-触摸系统的事件----
        //---------------------------------
        m_touchEventManager = GetComponent<TouchEventManager>();
        // Only the touch-down and drag handlers do anything, and only while player is false;
        // touch-up and double-touch are registered as empty.
        m_touchEventManager.registerScreenTouchEvent(new TouchEventManager.onScreenTouchDownDelegate(this._onScreenTouchDown),
         new TouchEventManager.onScreenTouchUpDelegate(this._onScreenTouchUp),
         new TouchEventManager.onScreenTouchDragDelegate(this._onScreenTouchDrag),
         new TouchEventManager.onScreenDoubleTouchedDelegate(this._onScreenDoubleTouched));
	}
	
	void Start () {
        // Start runs after every Awake, so m_scene, the player and the camera size already exist
        // when the scene is loaded, built as a new scene and mapped.
        m_scene.loadLocalData();
        m_scene.buildScene(true);
        m_scene.buildMap();

        //save scene data.
        if (m_scene.parts.Count > 0)
        {
            // The config is written only when the built scene has at least one part.
            m_scene.saveConfigData(DataPathManager.sceneData);
        }

        //move player.
        if (m_scene.gateway != null)
        {
            // The player is placed into the scene only when the scene has a gateway.
            m_player.immediatelyMoveTo(m_scene);
        }
    }
	
	// Update is called once per frame
	void Update () {
        // The toggles are applied every frame, so inspector changes take effect while playing.
        m_player.gameObject.SetActive(player);
        m_pathsViewer.visible = showPaths;

        _updateVisible();
        _updatePlayerMovement();

        if (m_camMoveTotalTime > 0f)
        {
            // _updateCameraMovement sets m_camMoveTotalTime back to 0 when it finishes, which ends
            // these calls.
            _updateCameraMovement(Time.deltaTime);
        }
    }

    //--------------------------------
    //控制player的显示
    //--------------------------------
    private void _updateVisible()
    {
        // The first branch runs when player turns off (halt the player); the second runs when it
        // turns back on (ease the camera to it).
        if(m_visibleFlag && !player)
        {
            m_visibleFlag = false;
            m_player.halt();
        }else if(!m_visibleFlag && player)
        {
            // The target is the player's position clamped to the map, reached over 0.25 seconds.
            moveCamera( revisePosWithCamera(m_player.transform.position), 0.25f);
            m_visibleFlag = true;
        }
    }

    //--------------------------------
    //-更新玩家的运动方向
    //--------------------------------
    private void _updatePlayerMovement()
    {
        if(player == false)
        {
            return;
        }

        m_player.update(Time.deltaTime);

        // A left click or a new first touch calls move; the player works out its own destination.
        if (Input.GetMouseButtonDown(0) ||
            (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
        {
            m_player.move();
        }

        // The camera is snapped to the clamped player position every frame while the player mode
        // is on.
        Camera.main.transform.position = revisePosWithCamera(m_player.transform.position);
    }


    //------------------------------
    //-使camera的位置确保在地图内
    //------------------------------
    public Vector3 revisePosWithCamera(Vector3 p)
    {
        // With offset (0,0), size (20,10) and m_camSize (4,3), the bounds are x in [-10,10] and y
        // in [-5,5]. A target of (8,-4) becomes (6,-2), because 8+4>10 gives 10-4 and -4-3<-5
        // gives -5+3. The camera's z is kept.
        float max_y = m_scene.offset.y + m_scene.size.y * 0.5f;
        float min_y = m_scene.offset.y - m_scene.size.y * 0.5f;
        float max_x = m_scene.offset.x + m_scene.size.x * 0.5f;
        float min_x = m_scene.offset.x - m_scene.size.x * 0.5f;

        Vector3 pos = Camera.main.transform.position;
        pos.x = p.x;
        pos.y = p.y;

        if (pos.x + m_camSize.x > max_x)
        {
            pos.x = max_x - m_camSize.x;
        }

        if (pos.x - m_camSize.x < min_x)
        {
            pos.x = min_x + m_camSize.x;
        }

        if (pos.y + m_camSize.y > max_y)
        {
            pos.y = max_y - m_camSize.y;
        }

        if (pos.y - m_camSize.y < min_y)
        {
            pos.y = min_y + m_camSize.y;
        }
        return pos;
    }

    public void moveCamera(Vector3 dest, float time = 0)
    {
        // The camera's current z is kept. A time of 0 moves the camera at once; any other time
        // starts a tween driven from Update.
        dest.z = Camera.main.transform.position.z;
        if(time == 0)
        {
            Camera.main.transform.position = dest;
        }
        else
        {
            m_camMoveTotalTime = time;
            m_camMoveTimer = 0;
            m_camMoveDest = dest;
            m_camOldPos = Camera.main.transform.position;
        }
    }

    private void _updateCameraMovement(float deltaTime)
    {
        // The move counts as finished when less than 0.001 s remains. The camera then snaps
        // exactly to the destination and the total time is cleared.
        if (m_camMoveTotalTime - m_camMoveTimer < 0.001f)
        {
            m_camMoveTotalTime = 0f;
            //移动到目标位置，用于修正.
            Camera.main.transform.position = m_camMoveDest;
        }
        else
        {
            Vector3 direction = m_camMoveDest - m_camOldPos;
            float dist = direction.magnitude;
            direction.Normalize();

            // The camera travels the straight line from the start position by the fraction
            // Func.curve_fastSlow returns for elapsed/total. For example, with a 0.25 s move at
            // 0.125 s the input is 0.5.
            Camera.main.transform.position = m_camOldPos + direction * Func.curve_fastSlow(m_camMoveTimer / m_camMoveTotalTime, 1f) * dist;
        }
        m_camMoveTimer += deltaTime;
    }

    //--------------------------------
    //-触摸系统相关的函数
    //--------------------------------
    void _onScreenTouchDrag(Vector3 touchPos)
    {
        if (player == false)
        {
            // The pan moves the camera against the finger's displacement since touch-down and then
            // clamps it to the map.
            Vector3 m = touchPos - m_screenTouchDownPos;
            Vector3 pos = Camera.main.transform.position;
            pos.x -= m.x;
            pos.y -= m.y;
            Camera.main.transform.position = revisePosWithCamera(pos);
        }
    }
    void _onScreenTouchDown(Vector3 touchPos)
    {
        if (player == false)
        {
            m_screenTouchDownPos = touchPos;
        }
    }
    void _onScreenTouchUp(Vector3 touchPos)
    {

    }
    void _onScreenDoubleTouched(Vector3 touchPos)
    {

    }
}
