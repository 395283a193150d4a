/*
 * A scene part of type DOOR with part id 3000 that stores a door's offset, width, closed flag and
 * its two path nodes.
 */
using UnityEngine;

[AddComponentMenu("场景/门")]
public class Door : Part
{
    public Vector2 posOffset;   //!门底相对门位置的偏移
    public float width;         //!门宽
    public bool isClosed;       //!关闭时两端路点阻断

    [HideInInspector]
    public Map.Node leftNode;   //!左端路点
    [HideInInspector]
    public Map.Node rightNode;  //!右端路点

    public Door()
        : base()
    {
        m_type = Type.DOOR;
        partId = 3000;
    }
}
