/*
 * Runs the title-screen stage. On init it finds the child GameStartupUI, enlarges its canvas
 * scaling and connects the four buttons to the click handlers. While idle, a timer cycle spawns a
 * copy of the startup show after gameStartShowWaitTime seconds and asks it to close after
 * gameStartShowPlayTime seconds. The cycle restarts when onGameShowClosed is called. The new-game
 * and continue handlers prepare data through MainGame and GameWorldManager before calling
 * startGame, and a confirm panel guards against replacing existing save data.
 */
using UnityEngine;
using UnityEngine.UI;


public class GameStartupStage : StageManager.Stage
{
    private GameStartupUI gameUI;
    private float m_waitTimer = 0.0f;
    private float m_playTimer = 0.0f;
    /// <summary>
    /// Moves Wait, then Play, then Close; only onGameShowClosed or _onEnter returns it to Wait.
    /// </summary>
    private StartupShowState m_showState;
    private GameStartupShow m_startupShow = null;
    public float gameStartShowPlayTime = 100.0f;
    public float gameStartShowWaitTime = 12.0f;
    public float gameStartShowFadeInOutTime = 0.7f;

    enum StartupShowState
    {
        Wait,
        Play,
        Close
    }

    protected override bool _onInit()
    {
        gameUI = GetComponentInChildren<GameStartupUI>();
        if (gameUI == null)
        {
            Debug.LogError("Not found GameStartupUI!");
            return false;
        }

        CanvasScaler canvasScaler = gameUI.GetComponent<CanvasScaler>();
        // Shrinks the reference resolution to 80%, e.g. 1920x1080 becomes 1536x864, so the UI
        // draws larger on screen; each call compounds the scaling.
        gameUI.GetComponent<CanvasScaler>().referenceResolution = canvasScaler.referenceResolution * 0.8f;

        EventTriggerListener listener = EventTriggerListener.Get(gameUI.uiNewGameBtn.gameObject);
        listener.onClick += onNewGameClicked;

        listener = EventTriggerListener.Get(gameUI.uiOldGameBtn.gameObject);
        listener.onClick += onContinueClicked;

        listener = EventTriggerListener.Get(gameUI.uiNewGameYesBtn.gameObject);
        listener.onClick += onNewGameConfirm;

        listener = EventTriggerListener.Get(gameUI.uiNewGameNoBtn.gameObject);
        listener.onClick += onNewGameCancel;

        return true;
    }

    protected override void _onRelease()
    {
    }

    protected override void _onEnter()
    {
        // Each entry restarts the idle cycle from a zero wait.
        m_showState = StartupShowState.Wait;
        m_playTimer = 0.0f;
        m_waitTimer = 0.0f;

        // The Continue button is visible only when save data exists; onNewGameClicked relies on
        // this visibility to decide whether to ask for confirmation.
        if (!MainGame.instance.haveGameData())
        {
            gameUI.uiOldGameBtn.gameObject.SetActive(false);
        }
        else
        {
            gameUI.uiOldGameBtn.gameObject.SetActive(true);
        }
    }

    protected override void _onLeave()
    {
        if (m_startupShow != null)
        {
            // The spawned show is parented to this stage, so it is destroyed here rather than left
            // running after the stage is left.
            Destroy(m_startupShow.gameObject);
        }
    }

    protected override void _onUpdate(float deltaTime)
    {
        // With no show prefab assigned, no timer advances and the state stays Wait.
        if (gameUI.startupShow != null)
        {
            switch (m_showState)
            {
                case StartupShowState.Wait:
                    {
                        m_waitTimer += deltaTime;
                        // With the default 12 seconds at 60 frames per second, the show spawns
                        // after about 720 frames.
                        if (m_waitTimer >= gameStartShowWaitTime)
                        {
                            m_startupShow = Object.Instantiate(gameUI.startupShow);
                            m_startupShow.fadeInOutTime = gameStartShowFadeInOutTime;
                            // Gives the show a way to call onGameShowClosed on this stage.
                            m_startupShow.startupStage = this;
                            m_startupShow.transform.SetParent(transform);
                            m_showState = StartupShowState.Play;
                            m_waitTimer = 0.0f;
                        }
                    }
                    break;
                case StartupShowState.Play:
                    {
                        m_playTimer += deltaTime;
                        if (m_playTimer >= gameStartShowPlayTime)
                        {
                            m_playTimer = 0.0f;
                            m_startupShow.close();
                            // Close does nothing in this switch; the cycle stays idle until
                            // onGameShowClosed runs.
                            m_showState = StartupShowState.Close;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }

    public void onGameShowClosed()
    {
        m_showState = StartupShowState.Wait;
        m_playTimer = 0.0f;
        m_waitTimer = 0.0f;
    }

    protected override void _onPause()
    {

    }

    protected override void _onResume()
    {
    }

    protected override void _onQuit()
    {

    }

    public void onNewGameClicked()
    {
        // The button being active means a save exists, so the confirm panel is shown instead of
        // overwriting the data at once.
        if (gameUI.uiOldGameBtn.isActiveAndEnabled)
        {
            gameUI.uiNewGameConfirm.gameObject.SetActive(true);
        }
        else
        {
            MainGame game = MainGame.instance;
            game.clearGameData();
            GameWorldManager wordlMgr = GameWorldManager.instance;
            wordlMgr.resetGameData();

            game.createNewData();

            game.startGame(false);
        }
    }

    public void onContinueClicked()
    {
        GameWorldManager.instance.resetGameData();

        MainGame game = MainGame.instance;

        bool cont = true;
        // If loading fails, the save is replaced with fresh data exactly as for a new game, and
        // startGame is told not to continue.
        if (!game.loadGameData())
        {
            game.clearGameData();
            GameWorldManager wordlMgr = GameWorldManager.instance;
            wordlMgr.resetGameData();

            game.createNewData();

            cont = false;
        }

        game.startGame(cont);
    }

    public void onNewGameConfirm()
    {
        MainGame game = MainGame.instance;
        game.clearGameData();
        GameWorldManager wordlMgr = GameWorldManager.instance;
        wordlMgr.resetGameData();

        game.createNewData();

        game.startGame(false);

        // The confirm panel is hidden only after startGame returns.
        gameUI.uiNewGameConfirm.gameObject.SetActive(false);
    }

    public void onNewGameCancel()
    {
        gameUI.uiNewGameConfirm.gameObject.SetActive(false);
    }
}
