/*
 * Play-test stage for SceneEditorEx: on entering it glides the camera to the player and hooks the
 * player's move events; each frame it updates the player, moves it on clicks or touches not over
 * UI and makes the camera follow; on leaving it halts the player and unhooks the events. The edit
 * button switches to the edit stage.
 */
using UnityEngine;
using static StageManager;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SceneTestStageEx : Stage
{
    //my
    private SceneEditorEx m_sceneEditor;
    //UI

    // Use this for initialization
    protected override bool _onInit()
    {
        // The editor must be a component on the direct parent; without it init fails and logs the
        // stage name.
        m_sceneEditor = transform.parent.GetComponent<SceneEditorEx>();
        if (m_sceneEditor == null)
        {
            Debug.LogError("Not found SceneEditor! :in " + sName);
            return false;
        }
        return true;
    }
    protected override void _onRelease()
    {

    }
    protected override void _onEnter()
    {
        
        if (m_sceneEditor.player != null)
        {
            m_sceneEditor.player.registerMoveEvent(_onPlayerMoveStart, _onPlayerMoveStop);
        }
        if (m_sceneEditor.player != null)
            m_sceneEditor.moveCamera(m_sceneEditor.revisePosWithCamera(m_sceneEditor.player.transform.position), 0.2f);
        //make the camera can't be operated immediately
        m_onScreenMovementTimer = 0.2f;
    }
    protected override void _onLeave()
    {

        if (m_sceneEditor.player != null)
        {
            m_sceneEditor.player.halt();
            m_sceneEditor.player.releaseMoveEvent(_onPlayerMoveStart, _onPlayerMoveStop);

        }
    }
    /// <summary>
    /// Seconds left before the camera starts following the player; 0 means following.
    /// </summary>
    private float m_onScreenMovementTimer = 0;
    protected override void _onUpdate(float deltaTime)
    {
        if (m_sceneEditor.player != null)
            m_sceneEditor.player.update(deltaTime);

        if ((Input.GetMouseButtonDown(0) || Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                _onMouseButtonDown();
            }
        }
        // While the timer runs, per-frame following is skipped so it doesn't override the
        // 0.2-second camera move; once it drops under 0.001 it is set to exactly 0 so this
        // equality check holds from then on.
        if (m_onScreenMovementTimer == 0)
        {
            _updateCameraPos();
        }
        else if ((m_onScreenMovementTimer -= deltaTime) < 1e-3f)
        {
            m_onScreenMovementTimer = 0f;
            _updateCameraPos();
        }
        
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
    //Golbs
    public void onEditButtonClicked()
    {
        m_sceneEditor.changeStage("SceneEditStageEx");
    }

    //func
    void _onMouseButtonDown()
    {
        if (m_sceneEditor.player != null)
            m_sceneEditor.player.move();
    }
    void _onPlayerMoveStart()
    {

    }
    void _onPlayerMoveStop()
    {
    }
    private void _updateCameraPos()
    {
        if (m_sceneEditor.player == null)
        {
            return;
        }
        Camera.main.transform.position = m_sceneEditor.revisePosWithCamera(m_sceneEditor.player.transform.position);
    }
}
