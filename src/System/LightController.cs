/*
 * Wraps a Light so its intensity tracks the world light level, and keeps it in a group for
 * switching.
 */
using UnityEngine;

/// <summary>
/// 灯光控制器（组件）
/// </summary>
[AddComponentMenu("扩展组件/灯光组控制器")]
public class LightController : MonoBehaviour {

    public int groupId;                     // 所属灯光组控制器ID

    private Light m_light;                  // 灯光
    [HideInInspector]
    public float lightValue;                // 灯光强度值（当灯打开后根据这个值来进行智能化的亮暗处理）

    public Light gameLight {
        get {
            return m_light;
        }
    }

    public void onGameTimeUpdate(float gameDeltaTime) {
        if (m_light.enabled) {
            // Intensity is the light's base value minus the world light value, floored at 0, e.g.
            // 0.8 − 0.5 = 0.3, while a world value of 1.0 gives 0.
            float newVal = lightValue - GameWorldManager.instance.worldLightValue;
            m_light.intensity = (newVal < 0f) ? 0f : newVal;
        }
    }

    void Awake() {
        m_light = GetComponent<Light>();
        // The inspector intensity is kept as the base value, then the light starts off until a
        // switch or saved data enables it.
        lightValue = m_light.intensity;

        m_light.enabled = false;
    }
}
