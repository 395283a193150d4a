/*
 * Whenever the component wakes, including in the editor, it keeps the object's local x and y and
 * sets its local z to -0.04.
 */
using UnityEngine;

/// <summary>
/// 物件前景组件
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(SpriteRenderer))]
[AddComponentMenu("场景/物件前景组件")]
public class GoodsForeground : MonoBehaviour
{
    private void Awake()
    {
        //修改Goods预制的Z坐标
        //---------------------------
        Vector3 localPos = transform.localPosition;
        localPos.z = -0.04f;
        transform.localPosition = localPos;
        //---------------------------
    }
}
