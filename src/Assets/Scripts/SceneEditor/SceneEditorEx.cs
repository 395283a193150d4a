/*
 * Holds the editable scene state for the scene editor stage: its id, size, offset and the road,
 * stair and door parts placed under a parts group. On init it loads a scene file from the
 * save-data folder and registers child stages, then pans the camera on each update. Parts are read
 * from and written to a binary ".scene" file, and updateMapData turns the current roads, stairs
 * and doors into path lines and nodes in the shared Map. Each part is tracked in m_allParts and
 * also in its per-type list, so the lists must be changed together.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class SceneEditorEx: EditorStage
{
    //scene prop
    public int sceneId;
    public string sceneName;
    public string stage;
    public Vector2 sceneSize;
    public Vector2 sceneOffset;
    //SceneManager
    private List<Road> m_roads = new List<Road>();
    private List<Door> m_doors = new List<Door>();
    private List<Stair> m_stairs = new List<Stair>();
    private List<Part> m_allParts = new List<Part>();
    //par
    private Transform m_partsGroup;
    //player
    private Player m_player;
    //other
    public PathsViewer pathsViewer;
    //TouchEvent
    public TouchEventManager touchEventManager;
    //cam move
    private Vector2 m_camSize;
    /// <summary>
    /// Pan state set by moveCamera; a m_camMoveTotalTime above zero means a pan is in progress, and
    /// _onUpdate keeps advancing it.
    /// </summary>
    private float m_camMoveTimer = 0;
    private float m_camMoveTotalTime = 0;
    private Vector3 m_camMoveDest;
    private Vector3 m_camOldPos;
    //cam get
    public List<Road> roads { get { return m_roads; } }
    public List<Door> doors { get { return m_doors; } }
    public List<Stair> stairs { get { return m_stairs; } }
    public List<Part> parts { get { return m_allParts; } }
    public Vector2 offset { get { return sceneOffset; } }
    public Vector2 size { get { return sceneSize; } }
    public Vector2 cameraSize { get { return m_camSize; } }
    public Player player { get { return m_player; } }
    //get
    public Canvas UICanvas { get { return m_canvas; } }
    //override
    public override string sName { get { return "SceneEditor"; } }
    // Use this for initialization
    void Awake()
    {
        init();
    }

    // Update is called once per frame
    void Update()
    {
        update(Time.deltaTime);
    }
    protected override bool _onInit()
    {
        // DataPathManager must be initialised before its folders are read, and prefabs must be
        // loaded before loadData, since loading creates parts through PrefabFactory.
        DataPathManager.init();
        DataPathManager.sceneData = DataPathManager.saveData; // 编辑器的场景文件存放在存档目录
        PrefabFactory.instance.load();

        // Stores the world-space point of the screen's far pixel corner; revisePosWithCamera uses
        // its x and y as the margin the camera keeps from the scene edges.
        m_camSize = Camera.main.ScreenToWorldPoint(Camera.main.pixelRect.size);

        // The parts group must exist before loading, because loaded parts are parented to it and
        // clearData destroys its children; without it init fails.
        m_partsGroup = transform.FindChild("PartsGroup");
        if (m_partsGroup == null)
        {
            Debug.LogError("Not found Parts Group!");
            return false;
        }
        m_player = GetComponentInChildren<Player>();

        //load data
        if (!loadData(DataPathManager.sceneData, "NewScene"))
        {
            if (loadData(DataPathManager.sceneData, "default"))
            {
                Debug.Log("Default SceneData loaded.");
            }
            else
            {
                sceneName = "NewScene";
                Debug.Log("Not found SceneData.");
            }

        }
        //create all stages
        for (int i = 0; i < transform.childCount; ++i)
        {
            // Every direct child carrying a Stage component is registered under its sName; a later
            // child with the same name replaces the earlier one.
            var tmp = transform.GetChild(i).GetComponent<StageManager.Stage>();
            if (tmp != null)
            {
                m_stages[tmp.sName] = tmp;
            }
        }
        //pathsViewer
        pathsViewer.init();
        return true;
    }
    protected override void _onRelease()
    {

    }
    protected override bool onOpen(string stage)
    {
        return true;
    }
    protected override void _onUpdate(float deltaTime)
    {
        // Copies the current stage's name into the public field each frame.
        stage = m_currentStage.sName;
        //update movement
        if (m_camMoveTotalTime > 0)
            _updateCameraMovement(deltaTime);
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
    /// func
    public void moveCamera(Vector3 dest, float time = 0f)
    {
        // Keeps the camera's own depth so only x and y change.
        dest.z = Camera.main.transform.position.z;
        // A time of zero jumps at once; otherwise the pan is started here and carried out frame by
        // frame by _updateCameraMovement.
        if (time == 0)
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
        // Once less than a millisecond of the pan remains, the camera snaps to the destination,
        // and the zero total time stops further updates.
        if (m_camMoveTotalTime - m_camMoveTimer < 1e-3f)
        {
            m_camMoveTotalTime = 0;
            Camera.main.transform.position = m_camMoveDest;
        }
        else
        {
            Vector3 dir = m_camMoveDest - m_camOldPos;
            float dis = dir.magnitude;
            dir.Normalize();
            // Position is the start plus the full distance scaled by the curve value of the
            // elapsed fraction; for example, in a 2-second pan the fraction is 0.5 after 1 second.
            // The timer is advanced after positioning, so the first frame uses a fraction of 0.
            Camera.main.transform.position = m_camOldPos + dir * Func.curve_fastSlow(m_camMoveTimer / m_camMoveTotalTime, 1f) * dis;
        }
        m_camMoveTimer += deltaTime;
    }
    public void updateMapData()
    {
        Map map = Map.instance;
        // The map is rebuilt from scratch, so every call discards nodes added earlier, including
        // door nodes.
        map.clear();
        foreach (Road road in m_roads)
        {
            map.addMainPathByLine(road.left, road.right);
        }
        foreach (Stair stair in m_stairs)
        {
            map.addMainPathByLine(stair.top, stair.buttom);
        }
        // Doors are handled after roads and stairs are added, so the intersection queries run
        // against those lines.
        foreach (Door door in m_doors)
        {
            // The left and right points sit half the door width either side of its position,
            // lowered by the door's y offset; for example, a door at (5, 2) with width 2 and
            // offset y 1 gives (4, 1) and (6, 1).
            Vector2 l = door.transform.position;
            l.y -= door.posOffset.y;
            l.x -= door.width * 0.5f;
            Vector2 r = door.transform.position;
            r.y -= door.posOffset.y;
            r.x += door.width * 0.5f;
            Vector2 intersection = new Vector2();
            // A node with the door's closed state is added only where the map reports an
            // intersection, and it is stored on the door only if the map returns one.
            if (map.getVerticalLineIntersectionEx(l, ref intersection))
            {
                Map.Node node = map.addSingleNode(intersection, door.isClosed);
                if (node != null)
                    door.leftNode = node;
            }
            if (map.getVerticalLineIntersectionEx(r, ref intersection))
            {
                Map.Node node = map.addSingleNode(intersection, door.isClosed);
                if (node != null)
                    door.rightNode = node;
            }
        }

    }
    public void clearMapData()
    {
        Map.instance.clear();
    }
    public Vector3 revisePosWithCamera(Vector3 p)
    {
        //calculate the mincamera pos
        var maxYCameraPos = offset.y + size.y * 0.5f;
        var minYCameraPos = offset.y - size.y * 0.5f;
        var minXCameraPos = offset.x - size.x * 0.5f;
        var maxXCameraPos = offset.x + size.x * 0.5f;
        Vector3 pos = Camera.main.transform.position;

        // The camera's current z is kept; only x and y come from p.
        pos.x = p.x;
        pos.y = p.y;
        // Clamps so the camera stays a cameraSize margin inside the bounds; for example, offset
        // (0,0), size (20,10), cameraSize (4,3) and p.x 8 give 8+4 > 10, so x becomes 6. If the
        // margin is wider than half the scene, the later min check wins.
        if (pos.x + cameraSize.x > maxXCameraPos)
        {
            pos.x = maxXCameraPos - cameraSize.x;
        }
        if (pos.x - cameraSize.x < minXCameraPos)
        {
            pos.x = minXCameraPos + cameraSize.x;
        }
        if (pos.y + cameraSize.y > maxYCameraPos)
        {
            pos.y = maxYCameraPos - cameraSize.y;
        }
        if (pos.y - cameraSize.y < minYCameraPos)
        {
            pos.y = minYCameraPos + cameraSize.y;
        }

        return pos;
    }
    public void removePart(Part pt)
    {
        m_allParts.Remove(pt);
        // Types other than door, road and stair are removed only from m_allParts.
        switch (pt.type)
        {
            case Part.Type.DOOR:
                m_doors.Remove(pt as Door);
                break;
            case Part.Type.ROAD:
                m_roads.Remove(pt as Road);
                break;
            case Part.Type.STAIR:
                m_stairs.Remove(pt as Stair);
                break;
        }
        Destroy(pt.transform.gameObject);
    }
    //io
    public void clearData()
    {
        m_roads.Clear();
        m_doors.Clear();
        m_stairs.Clear();
        m_allParts.Clear();
        // Destroy takes effect after the current frame, so index-based iteration over the children
        // still visits each one.
        for (int i = 0; i < m_partsGroup.childCount; ++i)
        {
            Destroy(m_partsGroup.GetChild(i).gameObject);
        }
    }
    public void saveData(string path)
    {
        // The path is joined directly to the scene name, so it must end with a directory
        // separator; an existing file is overwritten.
        FileStream fs = new FileStream(path + sceneName + ".scene", FileMode.Create);
        BinaryWriter bw = new BinaryWriter(fs);
        //file type
        bw.Write("[SCEN]");

        bw.Write(sceneId);
        bw.Write(sceneSize.x);
        bw.Write(sceneSize.y);
        bw.Write(sceneOffset.x);
        bw.Write(sceneOffset.y);

        bw.Write(m_allParts.Count);
        foreach (var pt in m_allParts)
        {
            pt.saveData(bw);
        }
        bw.Close();
        fs.Close();
        fs.Dispose();
    }

    public bool loadData(string path, string name = "")
    {
        // An empty name is rejected, so with the default argument no file is looked for.
        if (name == string.Empty)
        {
            return false;
        }
        name += ".scene";
        DirectoryInfo folder = new DirectoryInfo(path);
        // The folder is scanned for an exact name match, so a missing file returns false without
        // opening anything.
        FileInfo[] files = folder.GetFiles();
        foreach (var file in files)
        {
            if (file.Name == name)
            {
                FileStream fs = new FileStream(path + name, FileMode.Open);
                BinaryReader br = new BinaryReader(fs);
                bool ok = true;
                try
                {
                    //file type
                    string fileType = br.ReadString();
                    // A wrong header returns false before any scene field is changed.
                    if (fileType != "[SCEN]")
                    {
                        Debug.Log("Bad SceneData! :" + path + name);
                        br.Close();
                        fs.Close();
                        return false;
                    }
                    // The scene name is the file name with its extension stripped.
                    sceneName = name.Substring(0, name.LastIndexOf('.'));
                    sceneId = br.ReadInt32();
                    Vector2 ve = new Vector2();
                    ve.x = br.ReadSingle();
                    ve.y = br.ReadSingle();
                    sceneSize = ve;
                    ve.x = br.ReadSingle();
                    ve.y = br.ReadSingle();
                    sceneOffset = ve;

                    int partNum = br.ReadInt32();

                    //create parts
                    PrefabFactory pf = PrefabFactory.instance;
                    for (int i = 0; i < partNum; ++i)
                    {
                        // Each part record is expected to start with an Int32 part id, which
                        // selects the prefab before the part reads the rest of its own data.
                        int partId = br.ReadInt32();
                        Part pt = pf.createPart(partId);
                        if (pt == null)
                        {
                            Debug.Log("Load part data failed! :" + path + name + "/partID:" + partId);
                            continue;
                        }
                        // Only road, stair and door parts get their own loadData call and per-type
                        // list; any other created part is still added to m_allParts and the group.
                        switch (pt.type)
                        {
                            case Part.Type.ROAD:
                                {
                                    Road rd = pt as Road;
                                    rd.loadData(br);
                                    m_roads.Add(rd);
                                    break;
                                }
                            case Part.Type.STAIR:
                                {
                                    Stair st = pt as Stair;
                                    st.loadData(br);
                                    m_stairs.Add(st);
                                    break;
                                }
                            case Part.Type.DOOR:
                                {
                                    Door dr = pt as Door;
                                    dr.loadData(br);
                                    m_doors.Add(dr);
                                    break;
                                }
                        }
                        m_allParts.Add(pt);
                        pt.transform.parent = m_partsGroup;
                    }
                }
                catch
                {
                    // Any read error clears all parts, including those loaded before the failure,
                    // but scene fields already read keep their new values.
                    Debug.Log("Bad SceneData! :" + path + name);
                    clearData();
                    ok = false;
                }

                br.Close();
                fs.Close();
                fs.Dispose();
                return ok;
            }
        }
        return false;
    }
}
