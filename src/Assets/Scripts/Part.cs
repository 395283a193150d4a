/*
 * Base component for scene objects that take touch input, can be entered or used by characters,
 * and can be saved and restored. Touch input arrives through onMouseDown, onMouseUp and
 * onMouseDrag, each of which runs the subclass hook first and then any registered listeners. State
 * is persisted either through a BaseData record or straight through a BinaryReader/BinaryWriter.
 * Both load paths set name, layer and transform, call the subclass _onLoad hook, and then call
 * _init, which prepares sprites and calls _onInit. Virtual members such as enter, permission and
 * bookPlace return permissive defaults for subclasses to override.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class Part : MonoBehaviour {
    public delegate void onTouchDownDelegate(Part part, Vector3 touchPos);
    public delegate void onTouchUpDelegate(Part part, Vector3 touchPos);
    public delegate void onTouchDragDelegate(Part part, Vector3 touchPos);
    public delegate void onSeatEngagedDelegate(Part target);

    /// <summary>
    /// Declaration order does not follow numeric order: BACKGROUND (10000) is listed after GOODS
    /// (20000).
    /// </summary>
    public enum Type {
        GATE = -10,
        GATEWAY = -1,
        CHARACTER = 1,
        ROAD = 1000,
        STAIR = 2000,
        DOOR = 3000,
        PLACE = 4000,
        GOODS = 20000,
        BACKGROUND = 10000
    }

    public int uId;
    public int partId;
    public string partName;
    public List<string> nameList = new List<string>();

    /// <summary>
    /// Set by subclasses (Place sets it in its constructor) and exposed read-only through type.
    /// </summary>
    protected Type m_type;

    /// <summary>
    /// A virtual auto-property, so subclasses can redirect it to their own fields, as Place does
    /// with info.
    /// </summary>
    public virtual object tempData { get; set; }
    /// <summary>
    /// Gives the runtime type of whatever is stored, not a declared type, and null when nothing is
    /// stored.
    /// </summary>
    public System.Type tempDataType {
        get {
            return tempData == null ? null : tempData.GetType();
        }
    }

    /// <summary>
    /// The default ignores user and special and returns the part's own world position.
    /// </summary>
    public virtual Vector3 bookPlace(Character user, bool special = false) {
        return transform.position;
    }
    public virtual bool haveEmptyPlace { get{ return true; } }
    public virtual bool onUsed {
        get {
            return false;
        }
    }
    public virtual bool enter(Character user, bool skipAnim = false) {
        return true;
    }
    public virtual void leave(Character user) {
    }
    public virtual bool permission(Character user) {
        return true;
    }
    public virtual bool isPublic { get { return true; } }
    public virtual GameScene locatedScene { get { return null; } }

    public Type type {
        get {
            return m_type;
        }
    }

    private event onTouchDownDelegate _onTouchDownEvent;
    private event onTouchUpDelegate _onTouchUpEvent;
    private event onTouchDragDelegate _onTouchDragEvent;
    protected event onSeatEngagedDelegate _onSeatEngagedEvent;

    /// <summary>
    /// A flat record whose load and save must touch fields in the same order, or every later field
    /// is misread.
    /// </summary>
    public class BaseData {
        public int partId;
        public int uId;
        public string objName;
        public int layer;
        public string tag = string.Empty;
        public Vector3 position;
        public Vector3 scale;
        public Quaternion rotation;
        /// <summary>
        /// Reads partId, uId, objName, tag, layer, position, scale, then rotation x, y, z, w,
        /// matching save; a stream cut short throws instead of returning partial data.
        /// </summary>
        public void load(System.IO.BinaryReader br) {
            partId = br.ReadInt32();
            uId = br.ReadInt32();
            objName = br.ReadString();
            tag = br.ReadString();
            layer = br.ReadInt32();
            position.x = br.ReadSingle();
            position.y = br.ReadSingle();
            position.z = br.ReadSingle();
            scale.x = br.ReadSingle();
            scale.y = br.ReadSingle();
            scale.z = br.ReadSingle();
            rotation.x = br.ReadSingle();
            rotation.y = br.ReadSingle();
            rotation.z = br.ReadSingle();
            rotation.w = br.ReadSingle();
        }
        public void save(System.IO.BinaryWriter bw) {
            bw.Write(partId);
            bw.Write(uId);
            bw.Write(objName);
            bw.Write(tag);
            bw.Write(layer);
            bw.Write(position.x);
            bw.Write(position.y);
            bw.Write(position.z);
            bw.Write(scale.x);
            bw.Write(scale.y);
            bw.Write(scale.z);
            bw.Write(rotation.x);
            bw.Write(rotation.y);
            bw.Write(rotation.z);
            bw.Write(rotation.w);
        }
    }

    private void Start() {

    }

    public virtual void update(float deltaTime) {

    }

    /// <summary>
    /// Runs only at the end of each loadData overload, after the subclass has restored its own
    /// state.
    /// </summary>
    private void _init() {
        RepeatSprite rs = GetComponent<RepeatSprite>();
        if(rs != null) {
            rs.init();
        }
        foreach(SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>()) {
            // Replaces the material on every SpriteRenderer in the hierarchy, overwriting whatever
            // material the prefab had.
            sr.material = Resources.Load<Material>("LightSprite");
        }
        // Runs last, so subclasses see both their loaded data and the replaced materials.
        _onInit();
    }

    /// <summary>
    /// Event handlers are multicast: registering the same delegate twice makes it fire twice. Each
    /// release removes one registration, and releasing one that is not registered does nothing.
    /// </summary>
    public void registerTouchEventDown(onTouchDownDelegate touchDown) {
        _onTouchDownEvent += touchDown;
    }
    public void registerTouchEventUp(onTouchUpDelegate touchUp) {
        _onTouchUpEvent += touchUp;
    }
    public void registerTouchEventDrag(onTouchDragDelegate touchDrag) {
        _onTouchDragEvent += touchDrag;
    }

    public void releaseTouchEventDown(onTouchDownDelegate touchDown) {
        _onTouchDownEvent -= touchDown;
    }
    public void releaseTouchEventUp(onTouchUpDelegate touchUp) {
        _onTouchUpEvent -= touchUp;
    }
    public void releaseTouchEventDrag(onTouchDragDelegate touchDrag) {
        _onTouchDragEvent -= touchDrag;
    }

    public void registerSeatEngagedEvent(onSeatEngagedDelegate del) {
        _onSeatEngagedEvent += del;
    }

    public void releaseSeatEngagedEvent(onSeatEngagedDelegate del) {
        _onSeatEngagedEvent -= del;
    }

    protected virtual void _onInit() { }

    public virtual bool apply() { return true; }

    /// <summary>
    /// Measures only in the XY plane, because z is dropped by converting to Vector2. For example,
    /// (0,0,5) to (3,4,-2) gives 5. It returns -1 when the target is inactive, so callers must
    /// treat negatives as "no distance".
    /// </summary>
    public float getDistance(Part target) {
        if(!target.isActiveAndEnabled) {
            return -1f;
        }
        Vector2 v1 = transform.position;
        Vector2 v2 = target.transform.position;
        return (v2 - v1).magnitude;
    }

    public virtual void onGameStart(bool isNewGame) { }
    public virtual void onGameEnded() { }
    public virtual void onActionStart(Action act, Character user) { }
    public virtual void onActionStop(Action act, Character user, ActionController.InterruptType interruptType) { }

    protected virtual void _onMouseDown(Vector3 pos) { }
    protected virtual void _onMouseUp(Vector3 pos) {}
    protected virtual void _onMouseDrag(Vector3 pos) { }

    /// <summary>
    /// The null check is needed because an event with no subscribers is null. The subclass reacts
    /// before any outside listener.
    /// </summary>
    public void onMouseDown(Vector3 pos) {
        this._onMouseDown(pos);
        if(_onTouchDownEvent != null){
            _onTouchDownEvent(this, pos);
        }
    }
    public void onMouseUp(Vector3 pos) {
        this._onMouseUp(pos);
        if(_onTouchUpEvent != null) {
            _onTouchUpEvent(this, pos);
        }
    }
    public void onMouseDrag(Vector3 pos) {
        this._onMouseDrag(pos);
        if(_onTouchDragEvent != null) {
            _onTouchDragEvent(this, pos);
        }
    }

    /// <summary>
    /// partId and tag from the record are not applied; the instance keeps the partId its own class
    /// set.
    /// </summary>
    public void loadData(BaseData bd) {
        this.uId = bd.uId;
        this.name = bd.objName;
        this.gameObject.layer = bd.layer;

        Transform p = this.transform;
        p.position = bd.position;
        p.rotation = bd.rotation;
        p.localScale = bd.scale;

        this._onLoad(bd);
        _init();
    }
    /// <summary>
    /// Expects name, layer, position xyz, scale xyz, then rotation w, x, y, z, followed by whatever
    /// the subclass _onLoad reads.
    /// </summary>
    public void loadData(BinaryReader br) {
        this.name = br.ReadString();
        this.gameObject.layer = br.ReadInt32();

        Vector3 pos = new Vector3();
        Vector3 scl = new Vector3();
        Quaternion rot = new Quaternion();
        Transform p = this.transform;
        pos.x = br.ReadSingle();
        pos.y = br.ReadSingle();
        pos.z = br.ReadSingle();
        scl.x = br.ReadSingle();
        scl.y = br.ReadSingle();
        scl.z = br.ReadSingle();
        // The rotation is read w-first, matching saveData(BinaryWriter) but not BaseData, which
        // uses x, y, z, w.
        rot.w = br.ReadSingle();
        rot.x = br.ReadSingle();
        rot.y = br.ReadSingle();
        rot.z = br.ReadSingle();
        p.position = pos;
        p.rotation = rot;
        p.localScale = scl;

        this._onLoad(br);
        _init();
    }
    /// <summary>
    /// The caller supplies the record; shared fields are overwritten first, so _onSave can add to
    /// or override them.
    /// </summary>
    public void saveData(ref BaseData bd) {
        bd.uId = this.uId;
        bd.partId = this.partId;
        bd.objName = this.name;
        bd.layer = this.gameObject.layer;
        Transform p = this.transform;
        bd.position = p.position;
        bd.rotation = p.rotation;
        bd.scale = p.localScale;
        this._onSave(ref bd);
    }
    /// <summary>
    /// Writes partId, name, layer, position, scale, rotation with w first, and then the subclass
    /// data from _onSave.
    /// </summary>
    public void saveData(BinaryWriter bw) {
        bw.Write(this.partId);
        bw.Write(this.name);
        bw.Write(this.gameObject.layer);
        Vector3 pos = this.transform.position;
        bw.Write(pos.x);
        bw.Write(pos.y);
        bw.Write(pos.z);
        Vector3 scl = this.transform.localScale;
        bw.Write(scl.x);
        bw.Write(scl.y);
        bw.Write(scl.z);
        Quaternion rot = transform.rotation;
        bw.Write(rot.w);
        bw.Write(rot.x);
        bw.Write(rot.y);
        bw.Write(rot.z);
        this._onSave(bw);
    }

    /// <summary>
    /// The empty defaults mean a plain Part writes and reads only the common fields.
    /// </summary>
    protected virtual void _onLoad(BinaryReader reader) { }
    protected virtual void _onSave(BinaryWriter writer) { }

    protected virtual void _onLoad(BaseData bd) { }
    protected virtual void _onSave(ref BaseData bd) { }

}
