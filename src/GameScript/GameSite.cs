/*
 * Marks a site in a scene by its sceneId and reports its local position. init must run before pos
 * is read, because the RectTransform is cached only there.
 */
using UnityEngine;

public class GameSite : MonoBehaviour
{
    public int sceneId = 0;

    private RectTransform m_rt = null;

    public Vector2 pos { get { return m_rt.localPosition; } }

    void Awake()
    {
       
    }

    public void init()
    {
        m_rt = GetComponent<RectTransform>();
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
