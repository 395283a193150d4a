/*
 * Draws debug markers for the Map's nodes and paths. Each node gets an instance of m_nodeObj and
 * each path gets a two-point line from m_pathObj, parented to this object. The markers are kept in
 * dictionaries keyed by the Map objects. While the viewer exists it follows Map change events, and
 * it rebuilds or clears everything when visible is toggled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class PathsViewer : MonoBehaviour {
    public int showPath;
    public int path;
    public int showNode;
    public int node;
    public bool visible = true;
    private bool m_visibleFlag = true;

    public GameObject m_pathObj;
    public GameObject m_nodeObj;
    private Dictionary<Map.Node, GameObject> m_nodeObjs = new Dictionary<Map.Node, GameObject>();
    private Dictionary<Map.Path, GameObject> m_pathObjs = new Dictionary<Map.Path, GameObject>();
	// Use this for initialization
	void Awake () {
        // Registered in Awake and removed in OnDestroy with the same handlers, so Map stops
        // calling into the viewer once it is destroyed.
        Map.instance.registerEvent(this._onAddPath, this._onRemovePath, this._onAddNode, this._onRemoveNode, this._onClear);
    }

	void OnDestroy () {
        Map.instance.unregisterEvent(this._onAddPath, this._onRemovePath, this._onAddNode, this._onRemoveNode, this._onClear);
    }

    public void init() {

    }
	
	// Update is called once per frame
	void Update () {
        // Refreshes the public count fields each frame, with markers shown next to the Map totals.
        this._updateVisible();
        this.showPath = m_pathObjs.Count;
        this.showNode = m_nodeObjs.Count;
        this.path = Map.instance.paths.Count;
        this.node = Map.instance.nodes.Count;
    }

    public void build() {
        foreach(Map.Node node in Map.instance.nodes.Values) {
            this._onAddNode(node);
        }
        foreach(Map.Path path in Map.instance.paths) {
            this._onAddPath(path);
        }
    }

    private void _updateVisible() {
        // Edge-triggered: hiding destroys all markers once, and showing rebuilds from the Map's
        // current nodes and paths. The handlers ignore events while hidden, so a rebuild is needed
        // to catch up.
        if(m_visibleFlag && !visible) {
            this._onClear();
            m_visibleFlag = false;
        } else if(!m_visibleFlag && visible) {
            this.build();
            m_visibleFlag = true;
        }
    }

    #region event funcions
    private void _onAddPath(Map.Path path) {
        if(!visible) {
            return;
        }
        GameObject pathObj = Instantiate(m_pathObj);
        this.m_pathObjs[path] = pathObj;
        pathObj.transform.SetParent(transform);
        LineRenderer line = pathObj.GetComponent<LineRenderer>();
        // Draws from nodeA to nodeB on the System sorting layer. The positions are copied once,
        // when the path is added.
        line.sortingLayerName = "System";
        line.SetPosition(0, path.nodeA.position);
        line.SetPosition(1, path.nodeB.position);
    }
    private void _onRemovePath(Map.Path path) {
        if(!visible) {
            return;
        }
        // Expects a marker for this path, since the dictionary indexer throws KeyNotFoundException
        // for a missing key. Destroy takes effect at the end of the frame.
        Destroy(m_pathObjs[path]);
        m_pathObjs.Remove(path);
    }
    private void _onAddNode(Map.Node node) {
        if(!visible) {
            return;
        }
        GameObject obj = Instantiate(m_nodeObj, node.position, new Quaternion()) as GameObject;
        m_nodeObjs[node] = obj;
        obj.transform.SetParent(transform);
    }
    private void _onRemoveNode(Map.Node node) {
        if(!visible) {
            return;
        }
        Destroy(m_nodeObjs[node]);
        m_nodeObjs.Remove(node);
    }
    /// <summary>
    /// Runs whatever the value of visible, so both the Map's clear event and hiding remove every
    /// marker.
    /// </summary>
    private void _onClear() {
        foreach(GameObject obj in m_nodeObjs.Values) {
            Destroy(obj);
        }
        foreach(GameObject obj in m_pathObjs.Values) {
            Destroy(obj);
        }
        m_nodeObjs.Clear();
        m_pathObjs.Clear();
    }
    #endregion
}
