using UnityEngine;
using UnityEngine.UI;

public class SystemSpeaker : MonoBehaviour
{
    public Text uiSpeakText;

    private float m_speakTimer;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        m_speakTimer -= Time.deltaTime;
        if (m_speakTimer <= 0)
        {
            Destroy(gameObject);
        }
    }

    public void say(string text)
    {
        var config = GameWorldManager.instance.system;

        m_speakTimer = text.Length * config.characterTalkSpeed;
        if (m_speakTimer < config.characterTalkMinTime)
        {
            m_speakTimer = config.characterTalkMinTime;
        }

        uiSpeakText.text = text;
    }
}
