/*
 * Maintains a 2D road graph as a lazily created singleton: whole lines added with
 * addMainPathByLine are split into segment Paths wherever they cross or overlap other lines, and
 * addSingleNode can split a path at any point on it, with a reference count. A split Path keeps
 * its split node and two segments, forming a tree; the split path is taken out of m_paths and its
 * segments are added in its place, while m_nodes indexes live nodes by position. Removing a line
 * or single node walks these trees back and merges segments. The private _addPath and _removePath
 * keep both collections and node adjacency in step and raise the events that registerEvent
 * attaches to. getShortestPathPoints searches the live edges for a route between two nodes and
 * returns its points.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public class Map {

    /// <summary>
    /// Set only by the instance getter on first access.
    /// </summary>
    private static Map m_instance = null;
    /// <summary>
    /// Live edges of the graph; a path that gets split is removed from here and replaced by its two
    /// segments.
    /// </summary>
    List<Path> m_paths = new List<Path>();
    /// <summary>
    /// Whole lines in the order addMainPathByLine added them; each is the root of its own split
    /// tree, and removeMainPathByLine looks lines up here by their endpoints.
    /// </summary>
    List<Path> m_mainPaths = new List<Path>();
    /// <summary>
    /// Keyed by each node's exact position; addSingleNode and _addPath scan it with a 0.001
    /// tolerance instead, while removeSingleNode(Vector2) and _removePath use the exact key.
    /// </summary>
    Dictionary<Vector2, Node> m_nodes = new Dictionary<Vector2, Node>();

    /// <summary>
    /// Each event gets an empty handler first so the raise calls, which invoke the events with no
    /// null check, do not throw when nobody has called registerEvent.
    /// </summary>
    private Map() {
        _onAddPath += new onAddPathDelegate(this._onAddPathBase);
        _onRemovePath += new onRemovePathDelegate(this._onRemovePathBase);
        _onAddNode += new onAddNodeDelegate(this._onAddNodeBase);
        _onRemoveNode += new onRemoveNodeDelegate(this._onRemoveNodeBase);
        _onClear += new onClearDelegate(this._onClearBase);
    }
    
    /// <summary>
    /// Empties the three collections without touching the Path and Node objects, so their adjacency
    /// lists and splits stay as they were; only onClear fires, with no per-path or per-node events.
    /// </summary>
    public void clear() {
        m_paths.Clear();
        m_mainPaths.Clear();
        m_nodes.Clear();
        this._onClear();
    }

    /// <summary>
    /// Edge between two nodes. When split, crossNode is the split point, segments[0] runs nodeA to
    /// crossNode and segments[1] crossNode to nodeB; each segment may be split again, giving a
    /// binary tree.
    /// </summary>
    public class Path {
        public Node nodeA, nodeB;
        /// <summary>
        /// Marks the path as used by the route search; getShortestPathPoints resets it on every
        /// path in m_paths before searching.
        /// </summary>
        public bool passed;
        public Node crossNode;
        public Path[] segments = new Path[2];

        /// <summary>
        /// Registers itself in both nodes' lists, so it is reachable from its nodes at once; it
        /// joins Map.paths only through _addPath.
        /// </summary>
        public Path(Node n0, Node n1) {
            this.nodeA = n0;
            this.nodeB = n1;
            this.nodeA.addPath(this);
            this.nodeB.addPath(this);
        }

        /// <summary>
        /// Makes two fresh nodes even if nodes already exist at these positions; _cross may later
        /// swap in an existing node at a shared endpoint.
        /// </summary>
        public Path(Vector2 p0, Vector2 p1) {
            this.nodeA = new Node(p0);
            this.nodeB = new Node(p1);
            this.nodeA.addPath(this);
            this.nodeB.addPath(this);
        }

        /// <summary>
        /// Compares by reference, not position; returns null when n0 is neither endpoint.
        /// </summary>
        public Node opposite(Node n0) {
            if (n0 == this.nodeA) return this.nodeB;
            else if (n0 == this.nodeB) return this.nodeA;
            return null;
        }

        /// <summary>
        /// Euclidean distance between the endpoints, e.g. (0,0) to (3,4) gives 5.
        /// </summary>
        public float length {get{ return (this.nodeB.position - this.nodeA.position).magnitude;}}
    }

    /// <summary>
    /// Graph vertex holding every path that touches it.
    /// </summary>
    public class Node {
        List<Path> m_paths = new List<Path>();
        public Vector2 position;
        public bool obstructed;
        /// <summary>
        /// Count of addSingleNode calls holding this node: 1 when created there, raised for repeat
        /// calls, and the split is undone when removeSingleNode brings it back to 0. Zero on nodes
        /// made any other way.
        /// </summary>
        public int single;

        public Node(Vector2 point) {
            this.position = point;
        }

        public List<Path> paths { get {return this.m_paths;} }

        /// <summary>
        /// A path already listed (by reference) is refused with false, so a path is never listed
        /// twice at one node.
        /// </summary>
        public bool addPath(Path path) {
            foreach (Path p in this.m_paths) {
                if (p == path) return false;
            }
            this.m_paths.Add(path);
            return true;
        }
        
        public bool removePath(Path path) {
            return this.m_paths.Remove(path);
        }
        
        public void clear() {
            this.m_paths.Clear();
        }
        
        /// <summary>
        /// Matches endpoint nodes by reference, in either order; null when none matches.
        /// </summary>
        public Path getPath(Node a, Node b) {
            foreach (Path p in this.m_paths) {
                if (p.nodeA == a && p.nodeB == b || p.nodeB == a && p.nodeA == b) return p;
            }
            return null;
        }
        
        /// <summary>
        /// Same match by position, each endpoint compared with Func.equal_Vector2 at 0.001, either
        /// direction; _makeSegmentPath uses it to reuse an existing piece.
        /// </summary>
        public Path getPath(Vector2 p0, Vector2 p1) {
            foreach (Path p in this.m_paths) {
                if (Func.equal_Vector2(p.nodeA.position, p0, 0.001f) && Func.equal_Vector2(p.nodeB.position, p1, 0.001f) ||
                    Func.equal_Vector2(p.nodeB.position, p0, 0.001f) && Func.equal_Vector2(p.nodeA.position, p1, 0.001f)) 
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Plain list index, so it throws when the node has fewer paths than index + 1.
        /// </summary>
        public Path getPath(int index) {
            return this.m_paths[index];
        }
    }

    /// <summary>
    /// A candidate walk for the route search: the visited nodes in order and the summed
    /// straight-line length between consecutive ones.
    /// </summary>
    public class Route {
        float m_length;
        List<Node> m_nodes = new List<Node>();
        
        public Route(Node node) {
            this.m_nodes.Add(node);
        }
        
        /// <summary>
        /// Copies pref's node list and length before adding next, leaving pref unchanged so several
        /// routes can branch from one prefix.
        /// </summary>
        public Route(Route pref, Node next) {
            this.m_nodes.AddRange(pref.m_nodes);
            this.m_length = pref.m_length;
            this.addNode(next);
        }

        public Node lastNode {
            get {
                if (this.m_nodes.Count == 0) return null;
                return this.m_nodes[this.m_nodes.Count-1];
            }
        }

        public float length { get { return this.m_length;} }

        /// <summary>
        /// The first node adds no length; each later one adds its distance to the current last
        /// node, e.g. (0,0), (3,4), (3,6) gives 5 + 2 = 7.
        /// </summary>
        public void addNode(Node node) {
            if (this.m_nodes.Count > 0)
                this.m_length += (node.position - this.lastNode.position).magnitude;
            this.m_nodes.Add(node);
        }

        /// <summary>
        /// Adds offset to each node position and widens it to a Vector3 with z = 0, one point per
        /// node in visiting order.
        /// </summary>
        public void buildPathPoints(out Vector3[] points, Vector2 offset) {
            points = new Vector3[this.m_nodes.Count];
            for (int i=0; i<this.m_nodes.Count; i++) {
                points[i] = (Vector3)(this.m_nodes[i].position + offset);
            }
        }
    }

    public delegate void onAddPathDelegate(Path path);
    public delegate void onRemovePathDelegate(Path path);                                             
    public delegate void onAddNodeDelegate(Node node);
    public delegate void onRemoveNodeDelegate(Node node);
    public delegate void onClearDelegate();

    
    /// <summary>
    /// Raised directly by _addPath, _removePath and clear; registerEvent and unregisterEvent are
    /// the only public way to attach outside handlers.
    /// </summary>
    event onAddPathDelegate _onAddPath;
    event onRemovePathDelegate _onRemovePath;
    event onAddNodeDelegate _onAddNode;
    event onRemoveNodeDelegate _onRemoveNode;
    event onClearDelegate _onClear;
                                            
    /// <summary>
    /// Empty handlers attached in the constructor so every event always has at least one target.
    /// </summary>
    void _onAddPathBase(Path path) {}
    void _onRemovePathBase(Path path) {}
    void _onAddNodeBase(Node node) {}
    void _onRemoveNodeBase(Node node) {}
    void _onClearBase() { }
                                            
    /// <summary>
    /// Attaches all five handlers in one call; unregisterEvent must be given the same delegates for
    /// -= to detach them.
    /// </summary>
    public void registerEvent(onAddPathDelegate onAddPath, onRemovePathDelegate onRemovePath, 
             onAddNodeDelegate onAddNode, onRemoveNodeDelegate onRemoveNode, onClearDelegate onClear) {
        this._onAddPath += onAddPath;
        this._onRemovePath += onRemovePath;
        this._onAddNode += onAddNode;
        this._onRemoveNode += onRemoveNode;
        this._onClear += onClear;
    }

    public void unregisterEvent(onAddPathDelegate onAddPath, onRemovePathDelegate onRemovePath, 
             onAddNodeDelegate onAddNode, onRemoveNodeDelegate onRemoveNode, onClearDelegate onClear) {
        this._onAddPath -= onAddPath;
        this._onRemovePath -= onRemovePath;
        this._onAddNode -= onAddNode;
        this._onRemoveNode -= onRemoveNode;
        this._onClear -= onClear;
    }

    /// <summary>
    /// Constructs the one Map on first access.
    /// </summary>
    public static Map instance { 
        get {
            if (m_instance == null) {
                m_instance = new Map();
            }
            return m_instance;
        }
    }

    public Dictionary<Vector2, Node> nodes { get { return this.m_nodes; } }
    public List<Path> paths { get { return this.m_paths; } }
    
    /// <summary>
    /// Casts a downward ray from the origin at every edge via Func.isRayIntersect with 4 and
    /// Road.MAIN, and keeps the hit with the smallest drop origin.y minus hit.y; from origin y 10,
    /// hits at y 2 and y 5 give the one at y 5. intersection is left as it was when nothing is hit.
    /// </summary>
    public bool getVerticalLineIntersection(Vector2 verticalLineOrigin, ref Vector2 intersection) {
        float minDistance = 9999999f;
        float distance = 0f;
        Vector2 pos = new Vector2();
        bool result = false;
        foreach (Path p in m_paths) {
            if (Func.isRayIntersect(verticalLineOrigin, Vector2.down, 4, Func.Road.MAIN, p.nodeA.position, p.nodeB.position, ref pos)) {
                distance = verticalLineOrigin.y - pos.y;
                if (distance < minDistance) {
                    minDistance = distance;
                    intersection = pos;
                }
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Same nearest-below search, but Func.isRayIntersect is called with 0.3f and Road.NONE.
    /// </summary>
    public bool getVerticalLineIntersectionEx(Vector2 verticalLineOrigin, ref Vector2 intersection) {
        float minDistance = 9999999f;
        float distance = 0f;
        Vector2 pos = new Vector2();
        bool result = false;
        foreach (Path p in m_paths) {
            if (Func.isRayIntersect(verticalLineOrigin, Vector2.down, 0.3f, Func.Road.NONE, p.nodeA.position, p.nodeB.position, ref pos)) {
                distance = verticalLineOrigin.y - pos.y;
                if (distance < minDistance) {
                    minDistance = distance;
                    intersection = pos;
                }
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Takes the first edge whose line contains the point, then either reuses a node within 0.001
    /// of the point or splits that edge there. Returns null if no edge contains the point or the
    /// existing node is obstructed.
    /// </summary>
    public Node addSingleNode(Vector2 point, bool obstructed = false) {
        foreach (Path p in m_paths) {
            if (Func.isPointInLine(point, p.nodeA.position, p.nodeB.position)) {
                // find in nodes
                foreach (Vector2 v in m_nodes.Keys) {
                    if (Func.equal_Vector2(v, point, 0.001f)) {
                        Node existedNode = m_nodes[v];
                        if (existedNode.obstructed) return null;
                        if (obstructed) existedNode.obstructed = true;
                        if (existedNode.single > 0) existedNode.single++;
                        return existedNode;
                    }
                }
                // New split: p becomes the parent of two segments through the node and is swapped
                // out of m_paths for them.
                Node node = new Node(point);
                node.single = 1;
                node.obstructed = obstructed;
                p.crossNode = node;
                p.segments[0] = new Path(p.nodeA, node);
                p.segments[1] = new Path(node, p.nodeB);
                // Returning right after these edits keeps the foreach over m_paths from moving on
                // after the list changed.
                this._removePath(p);
                this._addPath(p.segments[0]);
                this._addPath(p.segments[1]);
                return node;
            }
        }
        return null;
    }

    /// <summary>
    /// Drops one hold on a node made by addSingleNode; the last hold merges the node's two paths
    /// back into one. Returns false for null or a node not in m_nodes, true otherwise.
    /// </summary>
    public bool removeSingleNode(Node node, bool obstructed = false) {        
        if (node == null) return false;
        if (!m_nodes.ContainsValue(node)) return false;
        if (node.single > 0) {
            if (--node.single == 0) {
                // _mergeSegmentPath has already attached the joined path to both far nodes, so
                // removing the two segments leaves those nodes with paths and in m_nodes, while
                // this node loses both and is unregistered. getPath(0) is read twice because the
                // first removal shifts the other segment to index 0.
                this._addPath(this._mergeSegmentPath(node));
                this._removePath(node.getPath(0));
                this._removePath(node.getPath(0));
                node.clear();
                return true;
            }
        }
        // Reached when the count is still above zero or the node was never counted; it only clears
        // the obstructed flag when asked.
        if (obstructed) {
            node.obstructed = false;
        }
        return true;
    }

    /// <summary>
    /// Same as the Node overload, but the node is found by exact key in m_nodes, with no tolerance.
    /// </summary>
    public bool removeSingleNode(Vector2 point, bool obstructed = false) {
        Node node;
        if (m_nodes.TryGetValue(point, out node)) {
            if (node.single > 0) {
                if (--node.single == 0) {
                    this._addPath(this._mergeSegmentPath(node));
                    this._removePath(node.getPath(0));
                    this._removePath(node.getPath(0));
                    node.clear();
                    return true;
                }
        	}
        	if (obstructed) {
                node.obstructed = false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds a whole line as new nodes and a new edge, then meets it with every existing main line;
    /// any Func.isTwoLineIntersect result above NO_CROSS counts, and its kind picks the handler.
    /// </summary>
    public void addMainPathByLine(Vector2 p0, Vector2 p1) {
        Path newPath = new Path(p0, p1);
        this._addPath(newPath);

        Vector2[] intersection;
        foreach (Path oldPath in m_mainPaths) {
            Func.CrossType type = Func.isTwoLineIntersect(oldPath.nodeA.position, oldPath.nodeB.position, p0, p1, out intersection);
            if (type > Func.CrossType.NO_CROSS) {
                if (type == Func.CrossType.COLLINEAR) this._crossCollinear(intersection[0], intersection[1], oldPath, newPath);
                else if (type == Func.CrossType.CONTAINS) this._crossContains(intersection[0], intersection[1], oldPath, newPath);
                else this._cross(intersection[0], oldPath, newPath);
            }
        }
        // Added to m_mainPaths only after the loop, so the line is never tested against itself.
        m_mainPaths.Add(newPath);
    }

    /// <summary>
    /// Finds the main line with these endpoints, either direction within 0.001, undoes its meeting
    /// with every other main line, then removes its remaining edges. Logs an error and returns
    /// false when no line matches.
    /// </summary>
    public bool removeMainPathByLine(Vector2 p0, Vector2 p1) {
        Vector2[] intersection;
        foreach (Path mainPath in m_mainPaths) {
            if (Func.equal_Vector2(mainPath.nodeA.position, p0, 0.001f) && Func.equal_Vector2(mainPath.nodeB.position, p1, 0.001f) ||
             Func.equal_Vector2(mainPath.nodeA.position, p1, 0.001f) && Func.equal_Vector2(mainPath.nodeB.position, p0, 0.001f)) {
                // separate
                foreach (Path oldPath in m_mainPaths) {
                    if (mainPath == oldPath) continue;
                    Func.CrossType type = Func.isTwoLineIntersect(oldPath.nodeA.position, oldPath.nodeB.position, p0, p1, out intersection);
                    if (type > Func.CrossType.NO_CROSS) {
                        // Handlers get the sub-paths looked up at the intersection points, not the
                        // root lines.
                        if (type == Func.CrossType.COLLINEAR) this._separateCollinear(intersection[0], intersection[1], this._findSegmentPath(intersection[0], oldPath), this._findSegmentPath(intersection[1], mainPath));
                        else if (type == Func.CrossType.CONTAINS) {
                            if (Func.equal_Vector2(intersection[0], oldPath.nodeA.position, 0.001f)) 
                                this._separateContains(intersection[0], intersection[1], this._findSegmentPath(intersection[0], mainPath), this._findSegmentPath(intersection[1], mainPath));
                            else this._separateContains(intersection[0], intersection[1], this._findSegmentPath(intersection[0], oldPath), this._findSegmentPath(intersection[1], oldPath));
                            
                        }
                        else this._separate(intersection[0], this._findSegmentPath(intersection[0], oldPath), this._findSegmentPath(intersection[0], mainPath));
                    }
                }
                // This changes m_mainPaths, so the method returns at once instead of continuing
                // the outer foreach.
                this._removeMainPath(mainPath);
                return true;
            }
        }
        Debug.LogErrorFormat("Not found mainPath with {0},{1}/{2},{3}", p0.x, p0.y, p1.x, p1.y);
        return false;
    }
    
    /// <summary>
    /// Clears every passed flag, seeds the search with a route holding only from, and on success
    /// turns the chosen route into points shifted by offset; points is null when none is found.
    /// </summary>
    public bool getShortestPathPoints(Node from, Node to, out Vector3[] points, Vector2 offset) {
        foreach (Path p in m_paths) { p.passed = false; }
        List<Route> routes = new List<Route>();
        Route route = new Route(from);
        routes.Add(route);
        bool result = this._getShortestRoute(to, ref route, ref routes);
        if (result) {
            route.buildPathPoints(out points, offset);
        } else 
            points = null;
        return result;
    }
    
    /// <summary>
    /// Adds the edge once and raises onAddPath only if it was new. Each endpoint node is registered
    /// only when no node in m_nodes lies within 0.001 of it; otherwise the existing node stays the
    /// registered one.
    /// </summary>
    void _addPath(Path path) {
        if (!m_paths.Contains(path)) {
            m_paths.Add(path);
            _onAddPath(path);
        }
        // The scan runs before either insertion, so both flags can be true for two endpoints at
        // one exact position; the second Dictionary.Add then throws on the duplicate key and the
        // catch below swallows it, logging only when that position is Vector2.zero.
        bool a = true, b = true;
        foreach (Node n in m_nodes.Values) {
            if (Func.equal_Vector2(n.position, path.nodeA.position, 0.001f)) {
                a = false;
            }
            if (Func.equal_Vector2(n.position, path.nodeB.position, 0.001f)) {
                b = false;
            }
            if (!a && !b) break;
        }
        if (a) {
            m_nodes.Add(path.nodeA.position, path.nodeA);
            this._onAddNode(path.nodeA);
        }
        if (b) {
            try {
                m_nodes.Add(path.nodeB.position, path.nodeB);
                this._onAddNode(path.nodeB);
            } 
            catch {
                if (path.nodeB.position == Vector2.zero) Debug.LogError("Node pos is null!");
            }
        } 
    }
    
    /// <summary>
    /// Detaches the edge from both nodes, unregisters any endpoint left with no paths (by exact
    /// key, raising onRemoveNode), then drops the edge from m_paths, raising onRemovePath only if
    /// it was there.
    /// </summary>
    bool _removePath(Path path) {
        path.nodeA.removePath(path);
        path.nodeB.removePath(path);

        if (m_nodes.ContainsKey(path.nodeA.position) && path.nodeA.paths.Count == 0) {
        	m_nodes.Remove(path.nodeA.position);
            this._onRemoveNode(path.nodeA);
        }
        if (m_nodes.ContainsKey(path.nodeB.position) && path.nodeB.paths.Count == 0) {
            m_nodes.Remove(path.nodeB.position);
            this._onRemoveNode(path.nodeB);
        }
        bool result = m_paths.Remove(path);
        if (result) _onRemovePath(path);
        return result;
    }

    /// <summary>
    /// Acts only on lines in m_mainPaths, then removes every unsplit piece of the line's tree.
    /// </summary>
    bool _removeMainPath(Path path) {
        if (m_mainPaths.Remove(path)) {
            this._removeSegmentPath(path);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Recurses through splits so only unsplit pieces reach _removePath; a split parent left
    /// m_paths when it was split.
    /// </summary>
    void _removeSegmentPath(Path path) {
        if (path.crossNode == null) {
            this._removePath(path);
        } else {
            this._removeSegmentPath(path.segments[0]);
            this._removeSegmentPath(path.segments[1]);
        }
    }

    /// <summary>
    /// Undoes one crossing between from, a sub-path of a remaining line, and moveOff, a sub-path of
    /// the removed line, depending on whose split node sits at the intersection. from is made whole
    /// again only when its split node has single 0 and exactly two paths left.
    /// </summary>
    void _separate(Vector2 intersection, Path from, Path moveOff) {
        // Both were split at the same node: moveOff's two segments and its split are dropped.
        if (from.crossNode == moveOff.crossNode && from.crossNode != null) {
            this._removePath(moveOff.segments[0]);
            moveOff.segments[0] = null;
            this._removePath(moveOff.segments[1]);
            moveOff.segments[1] = null;
            moveOff.crossNode = null;
            // remove node
            if (from.crossNode.single == 0 && from.crossNode.paths.Count == 2) {
               this._removePath(from.segments[0]);
               from.segments[0] = null;
               this._removePath(from.segments[1]);
               from.segments[1] = null;
               from.crossNode = null;
               this._addPath(from);
            }
        } else if (from.crossNode != null && Func.equal_Vector2(from.crossNode.position, intersection, 0.001f)) {
            this._removePath(moveOff);
            // remove node
            if (from.crossNode.single == 0 && from.crossNode.paths.Count == 2) {
                this._removePath(from.segments[0]);
                from.segments[0] = null;
                this._removePath(from.segments[1]);
                from.segments[1] = null;
                from.crossNode = null;
                this._addPath(from);
            }
        } else if (moveOff.crossNode != null && Func.equal_Vector2(moveOff.crossNode.position, intersection, 0.001f)) {
            this._removePath(moveOff.segments[0]);
            moveOff.segments[0] = null;
            this._removePath(moveOff.segments[1]);
            moveOff.segments[1] = null;
            moveOff.crossNode = null;
        } else {
            this._removePath(moveOff);
        }
    }

    /// <summary>
    /// Takes out both of from's segments and moveOff's second segment, clears both splits, and puts
    /// from back as one edge.
    /// </summary>
    void _separateCollinear(Vector2 intersectionFrom, Vector2 intersectionMove, Path from, Path moveOff) {
        this._removePath(from.segments[0]);
        this._removePath(from.segments[1]);
        this._removePath(moveOff.segments[1]);
        from.segments[0] = null;
        from.segments[1] = null;
        from.crossNode = null;
        moveOff.segments[0] = null;
        moveOff.segments[1] = null;
        moveOff.crossNode = null;
        this._addPath(from);
    }

    /// <summary>
    /// The test on from.nodeA picks which side's two-level split is taken apart; only the else
    /// branch puts from back as one edge.
    /// </summary>
    void _separateContains(Vector2 intersectionFrom, Vector2 intersectionMove, Path from, Path moveOff) {
        if (Func.equal_Vector2(intersectionFrom, from.nodeA.position, 0.001f)) {
            this._removePath(moveOff.segments[0]);
            this._removePath(moveOff.segments[1].segments[1]);
            moveOff.segments[1].segments[0] = null;
            moveOff.segments[1].segments[1] = null;
            moveOff.segments[1].crossNode = null;
            moveOff.segments[0] = null;
            moveOff.segments[1] = null;
            moveOff.crossNode = null;
            from.segments[0] = null;
            from.segments[1] = null;
            from.crossNode = null;
        } else {
            this._removePath(from.segments[0]);
            this._removePath(from.segments[1].segments[0]);
            this._removePath(from.segments[1].segments[1]);
            from.segments[1].segments[0] = null;
            from.segments[1].segments[1] = null;
            from.segments[1].crossNode = null;
            from.segments[0] = null;
            from.segments[1] = null;
            from.crossNode = null;
            moveOff.segments[0] = null;
            moveOff.segments[1] = null;
            moveOff.crossNode = null;
            this._addPath(from);
        }
    }

    /// <summary>
    /// When the lines share an endpoint within 0.001 no split is made: newPath's end node is
    /// replaced throughout its tree by oldPath's node, which is given the piece of newPath that
    /// touches it.
    /// </summary>
    void _cross(Vector2 intersection, Path oldPath, Path newPath) {
        if (Func.equal_Vector2(newPath.nodeA.position, oldPath.nodeA.position, 0.001f)) {
            this._updateSegmentPathNode(newPath.nodeA, oldPath.nodeA, newPath);
            newPath.nodeA.addPath(this._findSegmentPath(newPath.nodeA, newPath));
            return;
        }
        if (Func.equal_Vector2(newPath.nodeA.position, oldPath.nodeB.position, 0.001f)) {
            this._updateSegmentPathNode(newPath.nodeA, oldPath.nodeB, newPath);
            newPath.nodeA.addPath(this._findSegmentPath(newPath.nodeA, newPath));
            return;
        }
        if (Func.equal_Vector2(newPath.nodeB.position, oldPath.nodeA.position, 0.001f)) {
            this._updateSegmentPathNode(newPath.nodeB, oldPath.nodeA, newPath);
            newPath.nodeB.addPath(this._findSegmentPath(newPath.nodeB, newPath));
            return;
        }
        if (Func.equal_Vector2(newPath.nodeB.position, oldPath.nodeB.position, 0.001f)) {
            this._updateSegmentPathNode(newPath.nodeB, oldPath.nodeB, newPath);
            newPath.nodeB.addPath(this._findSegmentPath(newPath.nodeB, newPath));
            return;
        }

        // A node already at the intersection in either tree is reused, so several lines crossing
        // at one point share one node.
        Node crossNode = this._findCrossNode(intersection, oldPath);
        if (crossNode == null) {
            crossNode = this._findCrossNode(intersection, newPath);
            if (crossNode == null) crossNode = new Node(intersection);
        }
        this._makeSegmentPath(crossNode, oldPath);
        this._makeSegmentPath(crossNode, newPath);
    }

    /// <summary>
    /// Overlapping collinear lines are split at each other's endpoints: oldPath at the newPath end
    /// matching intersectionOld, newPath at the oldPath end matching intersectionNew, falling back
    /// to nodeB when nodeA does not match.
    /// </summary>
    void _crossCollinear(Vector2 intersectionOld, Vector2 intersectionNew, Path oldPath, Path newPath) {
        Node crossNode = Func.equal_Vector2(intersectionOld, newPath.nodeA.position, 0.001f)? newPath.nodeA : newPath.nodeB;
        this._makeSegmentPath(crossNode, oldPath);
        crossNode = Func.equal_Vector2(intersectionNew, oldPath.nodeA.position, 0.001f)? oldPath.nodeA : oldPath.nodeB;
        this._makeSegmentPath(crossNode, newPath);
    }

    /// <summary>
    /// Splits one line at both endpoints of the other, then removes the other with _removePath;
    /// which plays which part depends on whether intersectionOld is at oldPath's nodeA.
    /// </summary>
    void _crossContains(Vector2 intersectionOld, Vector2 intersectionNew, Path oldPath, Path newPath) {
        if (Func.equal_Vector2(intersectionOld, oldPath.nodeA.position, 0.001f)) {
            this._makeSegmentPath(oldPath.nodeA, newPath);
            this._makeSegmentPath(oldPath.nodeB, newPath);
            this._removePath(oldPath);
        } else {
            this._makeSegmentPath(newPath.nodeA, oldPath);
            this._makeSegmentPath(newPath.nodeB, oldPath);
            this._removePath(newPath);
        }
    }

    /// <summary>
    /// Splits path at crossNode, descending into the segment that holds it when path is already
    /// split. Does nothing if crossNode is already an end or the split point.
    /// </summary>
    void _makeSegmentPath(Node crossNode, Path path) {
        if (path.nodeA == crossNode || path.nodeB == crossNode || path.crossNode == crossNode) 
            return;
        if (path.crossNode == null) {
            path.crossNode = crossNode;
            // A piece between the same positions already attached to crossNode is reused instead
            // of duplicated, so overlapping lines share one edge.
            Path segmentPath = crossNode.getPath(path.nodeA.position, crossNode.position);
            if (segmentPath != null) path.segments[0] = segmentPath;
            else {
                path.segments[0] = new Path(path.nodeA, crossNode);
                this._addPath(path.segments[0]);    
            }
            segmentPath = crossNode.getPath(crossNode.position, path.nodeB.position);
            if (segmentPath != null) path.segments[1] = segmentPath;
            else {
                path.segments[1] = new Path(crossNode, path.nodeB);
                this._addPath(path.segments[1]);
            }
            // The parent leaves m_paths once its segments are in, but stays as the tree node
            // holding them.
            this._removePath(path);
        } else if (Func.isPointInLine(crossNode.position, path.segments[0].nodeA.position, path.segments[0].nodeB.position)) {
            this._makeSegmentPath(crossNode, path.segments[0]);
        } else this._makeSegmentPath(crossNode, path.segments[1]);
    }

    /// <summary>
    /// Checks the endpoints, then the split node, then segments[0] before segments[1], for a node
    /// within 0.001 of point; null if none.
    /// </summary>
    Node _findCrossNode(Vector2 point, Path path) {
        if (Func.equal_Vector2(path.nodeA.position, point, 0.001f)) {
            return path.nodeA;
        } else if (Func.equal_Vector2(path.nodeB.position, point, 0.001f)) {
            return path.nodeB;
        } 
        if (path.crossNode == null) return null;
        if (Func.equal_Vector2(path.crossNode.position, point, 0.001f)) {
            return path.crossNode;
        }
        Node result = this._findCrossNode(point, path.segments[0]);
        if (result != null) return result;
        return this._findCrossNode(point, path.segments[1]);
    }

    /// <summary>
    /// Returns the first sub-path, root first and segments[0] before segments[1], that is split at
    /// crossNode or is unsplit with crossNode as an endpoint; null otherwise.
    /// </summary>
    Path _findSegmentPath(Node crossNode, Path path) {
        if (path.crossNode == null) {
            if (path.nodeA == crossNode || path.nodeB == crossNode) return path;
            return null;
        }
        if (path.crossNode == crossNode) 
            return path;
        Path result = this._findSegmentPath(crossNode, path.segments[0]);
        if (result != null) return result;
        return this._findSegmentPath(crossNode, path.segments[1]);
    }

    /// <summary>
    /// Same search by position within 0.001.
    /// </summary>
    Path _findSegmentPath(Vector2 intersection, Path path) {
        if (path.crossNode == null) {
            if (Func.equal_Vector2(path.nodeA.position, intersection, 0.001f) || Func.equal_Vector2(path.nodeB.position, intersection, 0.001f)) return path;
            return null;
        }
        if (Func.equal_Vector2(path.crossNode.position, intersection, 0.001f))
            return path;
        Path result = this._findSegmentPath(intersection, path.segments[0]);
        if (result != null) return result;
        return this._findSegmentPath(intersection, path.segments[1]);
    }

    /// <summary>
    /// Finds the sub-path whose endpoints are exactly these two nodes, in either order.
    /// </summary>
    Path _findSegmentPath(Node nodeA, Node nodeB, Path path) {
        if (path.nodeA == nodeA && path.nodeB == nodeB || path.nodeB == nodeA && path.nodeA == nodeB) 
            return path;
        if (path.crossNode == null) return null;
        Path result = this._findSegmentPath(nodeA, nodeB, path.segments[0]);
        if (result != null) return result;
        return this._findSegmentPath(nodeA, nodeB, path.segments[1]);
    }

    /// <summary>
    /// Linear search over live edges for these endpoint nodes, either order.
    /// </summary>
    Path _findPath(Node nodeA, Node nodeB) {
        foreach (Path p in m_paths) {
            if (p.nodeA == nodeA && p.nodeB == nodeB || p.nodeB == nodeA && p.nodeA == nodeB) 
                return p;
        }
        return null;
    }

    // join the two paths at a single node: the path it split is whole again, or, where a side is split further, the joined path replaces its part next to the node
    Path _mergeSegmentPath(Node node) {
        // node needs at least two paths; a and b are the far ends of the first two. Example: main
        // line A to B split at N into A to N and N to B, with A to N split again at C. N's paths C
        // to N and N to B make a and b the nodes C and B in list order; split is A to N, from's
        // split moves to C, and its segments become A to C plus the new path joining C and B.
        Node a = node.getPath(0).opposite(node), b = node.getPath(1).opposite(node);
        foreach (Path mainPath in m_mainPaths) {
            Path from = this._findSegmentPath(node, mainPath);
            if (from == null || from.crossNode != node) continue;
            Path split = from.segments[0].crossNode != null ? from.segments[0] : from.segments[1];
            from.crossNode = split.crossNode;
            // Neither side was split further, so from itself becomes the edge again and is
            // re-listed at its endpoints for the caller's _addPath.
            if (from.crossNode == null) {
                from.segments = new Path[2];
                from.nodeA.addPath(from);
                from.nodeB.addPath(from);
                return from;
            }
            Path merged = new Path(a, b);
            from.segments = split == from.segments[0] ? new Path[] { split.segments[0], merged } : new Path[] { merged, split.segments[1] };
            return merged;
        }
        // No main line has a sub-path split at this node, so a plain new path joins the two far
        // ends.
        return new Path(a, b);
    }

    /// <summary>
    /// Rewrites endpoint references to oldNode across the tree; crossNode fields are left as they
    /// are.
    /// </summary>
    void _updateSegmentPathNode(Node oldNode, Node newNode, Path path) {
        if (path.nodeA == oldNode) path.nodeA = newNode;
        if (path.nodeB == oldNode) path.nodeB = newNode;
        if (path.crossNode != null) {
            this._updateSegmentPathNode(oldNode, newNode, path.segments[0]);
            this._updateSegmentPathNode(oldNode, newNode, path.segments[1]);
        }
    }

    /// <summary>
    /// Best-first search over Route objects: the current route is extended one step along each
    /// unused path from its last node, keeping a neighbour only if it has more than one path or is
    /// the destination; then current leaves the list and the shortest remaining route becomes
    /// current for the next recursive call.
    /// </summary>
    public bool _getShortestRoute(Node dest, ref Route current, ref List<Route> routes) {
        // Checked before the obstruction test, so an obstructed destination can still be reached,
        // while an obstructed node elsewhere is never expanded.
        if (current.lastNode == dest) return true;
        Route pref = current;
        Node node = current.lastNode;
        if (!node.obstructed) {
            foreach (Path p in node.paths) {
                if (!p.passed) {
                    p.passed = true;
                    Node next = p.opposite(node);
                    // Dead-end nodes other than the destination are not queued.
                    if (next.paths.Count > 1 || next == dest) {
                        Route nextRoute = new Route(current, next);
                        routes.Add(nextRoute);
                    }
                }
            }
        }
        routes.Remove(pref);
        if (routes.Count > 0) {
            float len = 100000000f;
            // Strict < keeps the earliest route in the list on ties.
            foreach (Route r in routes) {
                if (r.length < len) {
                    len = r.length;
                    current = r;
                }
            }
            // One level of recursion per expanded route, so the depth grows with the number of
            // steps taken.
            return this._getShortestRoute(dest, ref current, ref routes);
        }
        // The list emptied without reaching dest, e.g. from is obstructed and is not the
        // destination, or nothing connects them.
        return false;
    }
}
