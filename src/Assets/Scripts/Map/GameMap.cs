/*
 * Map screen for Unity. init collects every GameSite under uiGroup, including inactive ones, into
 * a dictionary by scene id and hooks their clicks. It must run before open or any click. open
 * shows only visited sites plus the current one. Clicking another site selects it, shows the move
 * button and the cost, and starts a scale pulse in Update. move turns the distance between sites
 * into a travel time and hands it to the player's scene change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameMap : MonoBehaviour
{
    public RectTransform uiGroup;
    public RectTransform uiMoveBtn;
    public Text uiCostTime;
    public Image uiPlayer;

    public float moveSpeed = 10;
    public float effectZoomInRate = 0.5f;//放大特效放大倍数
    public float effectTime = 1; //一次行动效果的总时间(秒)
    public float effectRate = 0.7f; //一次行动的效果占用比例 

    private float m_effectZoomInSpeed;
    private float m_effectTimer;


    private Dictionary<int, GameSite> m_siteDict = new Dictionary<int, GameSite>();
    private GameSite m_target;
    private float m_defaultMoveTime;
    private float m_moveTime;

    private static GameMap _instance;
    public static GameMap instance
    {
        get { return _instance; }
    }


	public GameMap () {}

    //================================================================
    
    public void init()
    {
        _instance = this;

        GameSite[] sites = uiGroup.GetComponentsInChildren<GameSite>(true);
        foreach (GameSite site in sites)
        {
            // Sites that share a sceneId overwrite earlier ones. gs is declared inside the loop,
            // so each click handler captures its own site.
            GameSite gs = m_siteDict[site.sceneId] = site;
            gs.init();
            EventTriggerListener.Get(site.gameObject).onClick = delegate { _onGameSiteClicked(gs); };
        }
        

    }

    void Awake()
    {
    }

    /// <summary>
    /// Repeats every effectTime seconds: grows during the first half of the effectRate share,
    /// shrinks during the second half, then holds at 1. With defaults 0.5, 1 and 0.7, the scale
    /// grows at 0.5/s for 0.35s to about 1.175, returns to about 1 by 0.7s, and stays at 1 until
    /// 1s.
    /// </summary>
    void Update()
    {
        if (m_target != null)
        {
            m_effectZoomInSpeed = effectZoomInRate / effectTime;

            RectTransform rt = m_target.GetComponent<RectTransform>();
             
            m_effectTimer += Time.deltaTime;
            if (m_effectTimer < (effectRate * 0.5f * effectTime) )
            {
                float addValue = m_effectZoomInSpeed * Time.deltaTime;
                
                rt.transform.localScale += new Vector3(addValue, addValue, 0);
            }
            else if (m_effectTimer < (effectRate * effectTime))
            {
                float addValue = - m_effectZoomInSpeed * Time.deltaTime;
                rt.transform.localScale += new Vector3(addValue, addValue, 0);
            }
            else if (m_effectTimer < effectTime)
            {
                rt.transform.localScale = new Vector3(1,1,1);
            }
            else
            {
                // Time past effectTime in this frame is dropped, so the next cycle starts from
                // exactly zero.
                m_effectTimer = 0;
            }
        }
    }

    public void open()
    {
        Player p = GameWorld.Player;

        if (GameWorldManager.instance.sceneManager.currentScene.sceneID == 1)
        {
            p.say("有股神奇的力量在阻止我打开地图...", 0);
            return;
        }

        if (p.flagData.canNotChangeScene > 0)
        {
            p.say("现在哪也不能去,还是算了...", 0);
            return;
        }
        
        gameObject.SetActive(true);

        uiPlayer.sprite = p.faceSprite;

        // The current scene id must be a key in the site dictionary, or the indexer throws.
        GameSite curGs = m_siteDict[GameWorldManager.instance.sceneManager.currentScene.sceneID];
        uiPlayer.rectTransform.localPosition = curGs.pos + new Vector2(0,40);
        foreach (int id in m_siteDict.Keys)
        {
            m_siteDict[id].gameObject.SetActive(p.subInfo.sceneList.Contains(id) || id == GameWorldManager.instance.sceneManager.currentScene.sceneID);
        }
    }

    public void close()
    {
        _resetTarget();
        gameObject.SetActive(false);
    }

    public bool move(int targetSceneId)
    {
        GameWorldManager gwm = GameWorldManager.instance;
        GameScene tgtscene = gwm.sceneManager.findScene(targetSceneId);
        if (tgtscene == null)
            return false;

        // The cost is stored in the system before leaveScene, which presumably reads it during the
        // scene change.
        _updateMoveTime(tgtscene.sceneID);
        gwm.system.changeSceneCostTime = m_moveTime;

        gwm.player.leaveScene(tgtscene);

        return true;
    }

    public void move()
    {
        if (!GameWorld.Player.canChangeScene)
        {
            GameWorld.Player.say_system("还不能离开这里...");
            return;
        }
        if (m_target == null) return;
        move(m_target.sceneId);
    }

    private void _onGameSiteClicked( GameSite gs)
    {

        m_effectTimer = 0;
        _resetTarget();
        if (gs != m_siteDict[GameWorldManager.instance.sceneManager.currentScene.sceneID])
        {
            m_target = gs;
            uiMoveBtn.gameObject.SetActive(true);
            
            _updateMoveTime(gs.sceneId);
            // m_moveTime is distance/moveSpeed*60, so dividing by 60 and truncating shows
            // distance/moveSpeed. A distance of 255 at speed 10 gives 1530 and displays "25".
            uiCostTime.text = ((int)(m_moveTime / 60f)).ToString();

        }
    }

    private void _resetTarget()
    {
        if (m_target != null)
        {
            m_target.GetComponent<RectTransform>().localScale = new Vector3( 1, 1, 1);
            m_target = null;
        }
        uiMoveBtn.gameObject.SetActive(false);
    }

    private void _updateMoveTime(int targetSceneId)
    {
        GameWorldManager gwm = GameWorldManager.instance;

        int curSceneId = gwm.sceneManager.currentScene.sceneID;
        if (!m_siteDict.ContainsKey(curSceneId))
        {
            m_moveTime = 0; return;
        }

        if (!m_siteDict.ContainsKey(targetSceneId))
        {
            m_moveTime = 0; return;
        }

        GameSite curSite = m_siteDict[curSceneId];
        GameSite targetSite = m_siteDict[targetSceneId];
        // Distance between the two site positions, divided by moveSpeed and scaled by 60.
        m_moveTime = (curSite.pos - targetSite.pos).magnitude / moveSpeed * 60;
    }
}
