/*
 * Shows one thought bubble whose image is copied from a sprite prefab, and hides it when
 * closeThinkBox is called or an optional countdown runs out; the countdown is frozen while nothing
 * is shown or the game system is paused.
 */
using UnityEngine;
using UnityEngine.UI;

public class Thinker : MonoBehaviour {
    public RectTransform thinkBox;
    public Image thinkImage;

    float m_timer;
    string m_current = string.Empty;

    void Awake() {
    }

    void Update() {
        if (m_current == string.Empty || GameWorldManager.instance.system.pause) {
            return;
        }

        if (m_timer > 0) {
            m_timer -= Time.deltaTime;
            if (m_timer <= 0) {
                closeThinkBox();
            }
        }
    }

    public void openThinkBox(string thinkImageName, float time = 0) {
        // The timer is set before the name check, so reopening the same image only restarts its
        // countdown, and a failed lookup still changes the countdown of the bubble already shown;
        // a time of 0 keeps the bubble open until it is closed by hand.
        m_timer = time;

        if (m_current == thinkImageName) {
            return;
        }

        var render = PrefabFactory.instance.create<SpriteRenderer>(DataPathManager.resPrefabLoadPath + "Sprites/Think/" + thinkImageName);       
        if (render == null) {
            Debug.Log("Not found think image! :" + thinkImageName);
            return;
        }

        m_current = thinkImageName;
        thinkImage.sprite = render.sprite;
        thinkBox.gameObject.SetActive(true);
        DestroyImmediate(render.gameObject);
    }

    public void closeThinkBox() {
        m_timer = 0;
        m_current = string.Empty;
        thinkImage.sprite = null;
        thinkBox.gameObject.SetActive(false);
    }
}
