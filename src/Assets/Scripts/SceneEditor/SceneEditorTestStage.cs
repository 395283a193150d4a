/*
 * Runs the scene editor's play-test mode: on entering it fills a dropdown with the scene manager's
 * scene names, switches to the selected scene and saves, then each frame updates the player,
 * starts a move on clicks or touches not over UI, and keeps the main camera on the player inside
 * the scene's bounds. Scene-change callbacks halt the player before a switch and place it in the
 * new scene afterwards; they are registered on enter and released on leave.
 */
using UnityEngine;
using static StageManager;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class SceneEditorTestStage : Stage
{
    private SceneEditor m_sceneEditor;
    private Player m_player;
    private GameSceneManager m_sceneManager;
    //public
    public Dropdown sceneListUI;
    protected override bool _onInit()
    {
        // Player and scene manager come from the SceneEditor on a parent object, so this stage
        // must sit under one.
        m_sceneEditor = base.GetComponentInParent<SceneEditor>();
        m_player = m_sceneEditor.player;
        m_sceneManager = m_sceneEditor.sceneManager;
        return true;
    }
    protected override void _onRelease()
    {
    }
    protected override void _onEnter()
    {
        m_sceneManager.registerSceneEvent(_beforeSceneChange, _onSceneChanged);
        //SceneList
        sceneListUI.ClearOptions();
        if (m_sceneManager.scenes.Count > 0)
        {
            List<string> list = new List<string>();
            foreach (GameScene gs in m_sceneManager.scenes.Values)
            {
                list.Add(gs.name);
            }
            sceneListUI.AddOptions(list);
            // Switches to whichever option the dropdown's current index points at after refilling.
            m_sceneManager.changeScene(sceneListUI.options[sceneListUI.value].text);

            //Auto save
            m_sceneManager.saveData();
        }

    }
    protected override void _onLeave()
    {
        m_sceneManager.releaseSceneEvent(_beforeSceneChange, _onSceneChanged);
    }
    protected override void _onUpdate(float deltaTime)
    {
        _updatePlayerMovement();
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
    //function
    void _onSceneChanged()
    {
        // Scenes without a gateway leave the player where it is.
        if (m_sceneManager.currentScene.gateway != null)
        {
            m_player.immediatelyMoveTo(m_sceneManager.currentScene);
        }
    }
    void _beforeSceneChange()
    {
        m_player.halt();
    }
    void _updatePlayerMovement()
    {
        if (m_sceneManager.currentScene == null)
        {
            return;
        }
        m_player.update(Time.deltaTime);
        if ((Input.GetMouseButtonDown(0) || Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
        {
            // Clicks on UI elements such as the dropdown don't move the player.
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                m_player.move();
            }
        }

        Camera.main.transform.position = revisePosWithCamera(m_player.transform.position);
    }
    /// <summary>
    /// Clamps a target so the camera, treated as extending camSize on each side, stays inside the
    /// scene's rectangle; z keeps the camera's own value. E.g. offset.x 0 and size.x 20 give bounds
    /// -10..10; with camSize.x 4 and p.x 8, 12 &gt; 10 so x becomes 6. In a scene narrower than the
    /// camera the lower-bound check runs last and wins.
    /// </summary>
    public Vector3 revisePosWithCamera(Vector3 p)
    {
        var scene = m_sceneManager.currentScene;
        //calculate the mincamera pos
        var maxYCameraPos = scene.offset.y + scene.size.y * 0.5f;
        var minYCameraPos = scene.offset.y - scene.size.y * 0.5f;
        var maxXCameraPos = scene.offset.x + scene.size.x * 0.5f;
        var minXCameraPos = scene.offset.x - scene.size.x * 0.5f;
        Vector3 pos = Camera.main.transform.position;

        pos.x = p.x;
        pos.y = p.y;

        if (pos.x + m_sceneEditor.camSize.x > maxXCameraPos)
        {
            pos.x = maxXCameraPos - m_sceneEditor.camSize.x;
        }
        if (pos.x - m_sceneEditor.camSize.x < minXCameraPos)
        {
            pos.x = minXCameraPos + m_sceneEditor.camSize.x;
        }
        if (pos.y + m_sceneEditor.camSize.y > maxYCameraPos)
        {
            pos.y = maxYCameraPos - m_sceneEditor.camSize.y;
        }
        if (pos.y - m_sceneEditor.camSize.y < minYCameraPos)
        {
            pos.y = minYCameraPos + m_sceneEditor.camSize.y;
        }

        return pos;
    }
    //golb
    public void onSceneListUIChanged()
    {
        // Dropdown callback: switches to the newly selected scene.
        m_sceneManager.changeScene(sceneListUI.options[sceneListUI.value].text);
    }
}
