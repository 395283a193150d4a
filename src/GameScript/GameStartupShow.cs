using UnityEngine;

public class GameStartupShow : MonoBehaviour
{
    private float m_fadeInTimer;
    private float m_fadeOutTimer;
    private float m_alpha;
    private AudioSource m_audio;

    public GameStartupStage startupStage;
    public float fadeInOutTime = 0.5f;

    public void close()
    {
    }
}
