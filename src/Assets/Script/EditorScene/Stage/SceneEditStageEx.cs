/*
 * An editing stage of the scene editor. It finds the SceneEditorEx on its parent, and while the
 * stage is active the user can pan the camera by dragging the screen, move parts by dragging them,
 * and delete them by releasing them over the recycle bin. It also opens the save, load and create
 * panels and switches to the test stage. _onEnter registers touch handlers with the touch manager
 * and with every current part, and _onLeave removes the same handlers. For that reason, loading a
 * scene calls both of them around clearing and loading the data. m_isRecycleBinEntered is set by
 * the bin's enter and exit callbacks and read when a part is released.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SceneEditStageEx : StageManager.Stage
{
  // --- inner field
  public GameObject saveUI;
  public GameObject loadUI;
  public GameObject createUI;
  public Dropdown sceneDataListUI;
  public InputField sceneNameInputUI;
  public Image recycleBinButtonUI;

  private SceneEditorEx m_sceneEditor;

  private bool m_isPartTouched;
  private Vector2 m_partTouchOffset;
  private bool m_isRecycleBinEntered;

  private bool m_isScreenTouched;
  private Vector3 m_screenTouchDownPos;

  private float m_lastTouchTime;

  // --- virtual methods

  protected override bool _onInit()
  {
    // The editor must be a component of the parent object. Without it, init returns false.
    m_sceneEditor = transform.parent.GetComponent<SceneEditorEx>();
    if (m_sceneEditor == null)
    {
      UnityEngine.Debug.LogError("Not found SceneEditor! :in " + sName);
      return false;
    }

    m_sceneEditor.pathsViewer.gameObject.SetActive(false);

    return true;
  }

  protected override void _onRelease()
  {
  }

  protected override void _onEnter()
  {
    m_lastTouchTime = 0;

    // 监听屏幕拖动
    m_sceneEditor.touchEventManager.registerScreenTouchEvent(_onScreenTouchDown, _onScreenTouchUp, _onScreenTouchDrag, _onScreenDoubleTouched);

    // 监听部件拖动
    foreach (var item in m_sceneEditor.parts)
    {
      // Only the parts in the list at this moment get handlers.
      item.registerTouchEventDown(_onPartTouchDown);
      item.registerTouchEventUp(_onPartTouchUp);
      item.registerTouchEventDrag(_onPartTouchDrag);
    }
  }

  protected override void _onLeave()
  {
    // 释放监听
    m_sceneEditor.touchEventManager.releaseScreenTouchEvent(_onScreenTouchDown, _onScreenTouchUp, _onScreenTouchDrag, _onScreenDoubleTouched);
    foreach (var item in m_sceneEditor.parts)
    {
      item.releaseTouchEventDown(_onPartTouchDown);
      item.releaseTouchEventUp(_onPartTouchUp);
      item.releaseTouchEventDrag(_onPartTouchDrag);
    }
    m_sceneEditor.pathsViewer.gameObject.SetActive(false);
  }

  protected override void _onUpdate(float deltaTime)
  {
    m_sceneEditor.updateMapData();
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

  public void onShowPathButtonClicked(Button btn)
  {
    if (m_sceneEditor.pathsViewer.isActiveAndEnabled)
    {
      // The button turns red while the paths viewer is hidden and white while it is shown.
      btn.image.color = Color.red;
      m_sceneEditor.pathsViewer.gameObject.SetActive(false);
    }
    else
    {
      btn.image.color = Color.white;
      m_sceneEditor.pathsViewer.gameObject.SetActive(true);
    }
  }

  public void onTestButtonClicked()
  {
    m_sceneEditor.changeStage("SceneTestStageEx");
  }

  public void onSaveButtonClicked()
  {
    saveUI.transform.parent.SetSiblingIndex(-1);
    saveUI.SetActive(true);
    // The input is filled with the current scene name, so saving without editing keeps the name.
    sceneNameInputUI.text = m_sceneEditor.sceneName;
  }

  public void onSaveBackButtonClicked()
  {
    saveUI.transform.parent.SetSiblingIndex(1);
    saveUI.SetActive(false);
    sceneNameInputUI.text = string.Empty;
  }

  public void onSaveOkButtonClicked()
  {
    saveUI.transform.parent.SetSiblingIndex(1);
    // The typed text becomes the scene name before the data is saved into the sceneData directory.
    m_sceneEditor.sceneName = sceneNameInputUI.text;
    m_sceneEditor.saveData(DataPathManager.sceneData);
    saveUI.SetActive(false);
  }

  public void onLoadButtonClicked()
  {
    loadUI.transform.parent.SetSiblingIndex(-1);
    // The old options are cleared first, so a list reopened after files change shows no stale
    // entries.
    sceneDataListUI.ClearOptions();
    loadUI.SetActive(true);

    DirectoryInfo dir = new DirectoryInfo(DataPathManager.sceneData);
    var files = new List<string>();
    foreach (System.IO.FileInfo f in dir.GetFiles())
    {
      // The comparison is case-sensitive; for example "level1.scene" is listed as "level1", but
      // "A.SCENE" is skipped.
      if (f.Extension == ".scene")
      {
        string tra = f.Name.Substring(0, f.Name.LastIndexOf('.'));
        files.Add(tra);
      }
    }
    if (files.Count > 0)
      sceneDataListUI.AddOptions(files);
  }

  public void onLoadBackButtonClicked()
  {
    loadUI.transform.parent.SetSiblingIndex(1);
    loadUI.SetActive(false);
  }

  public void onLoadOkButtonClicked()
  {
    // With nothing to choose from, the panel stays open and nothing is loaded.
    if (sceneDataListUI.options.Count == 0)
      return;
    // Handlers are released from the old parts before clearing. _onEnter afterwards attaches
    // handlers to the newly loaded parts.
    _onLeave();

    m_sceneEditor.clearData();
    // The option text is the file name without its extension, as built in onLoadButtonClicked.
    m_sceneEditor.loadData(DataPathManager.sceneData, sceneDataListUI.options[sceneDataListUI.value].text);

    loadUI.transform.parent.SetSiblingIndex(1);
    loadUI.SetActive(false);

    _onEnter();
  }

  public void onCreateButtonClicked()
  {
    createUI.transform.SetSiblingIndex(-1);
    createUI.SetActive(true);
  }

  public void onCreateCloseButtonClicked()
  {
    createUI.transform.SetSiblingIndex(1);
    createUI.SetActive(false);
  }

  public void onRecycleBinEnter()
  {
    // Enlarging the bin to 1.2 shows that it is under the pointer, and the flag tells
    // _onPartTouchUp to delete the part.
    var scal = new Vector3(1.2f, 1.2f, 1f);
    recycleBinButtonUI.transform.localScale = scal;
    m_isRecycleBinEntered = true;
  }

  public void onRecycleBinExit()
  {
    var scal = new Vector3(1f, 1f, 1f);
    recycleBinButtonUI.transform.localScale = scal;
    m_isRecycleBinEntered = false;
  }

  // --- private method

  private void _onScreenTouchDrag(Vector3 touchPos)
  {
    // The offset is measured from the press point and applied against the camera's current
    // position. For example, a press at (0,0) and a drag to (2,1) move the camera by (-2,-1)
    // before revisePosWithCamera is applied.
    var touchPos_diff = touchPos - m_screenTouchDownPos;

    Vector3 camPos = Camera.main.transform.position;
    camPos.x -= touchPos_diff.x;
    camPos.y -= touchPos_diff.y;
    Camera.main.transform.position = m_sceneEditor.revisePosWithCamera(camPos);
  }

  private void _onScreenTouchDown(Vector3 touchPos)
  {
    m_screenTouchDownPos = touchPos;
  }

  private void _onScreenTouchUp(Vector3 touchPos)
  {
  }

  private void _onScreenDoubleTouched(Vector3 touchPos)
  {
    // A double tap sends the camera to the player's position, run through revisePosWithCamera,
    // with 0.2 as the second argument.
    m_sceneEditor.moveCamera(m_sceneEditor.revisePosWithCamera(m_sceneEditor.player.transform.position), 0.2f);
  }

  private void _onPartTouchDown(Part part, Vector3 touchPos)
  {
    m_isPartTouched = true;
    // The offset keeps the grab point under the finger: a part at (5,5) touched at (4,4) stores
    // (1,1), so dragging to (6,6) places it at (7,7).
    m_partTouchOffset = part.transform.position - touchPos;
  }

  private void _onPartTouchUp(Part part, Vector3 touchPos)
  {
    m_partTouchOffset = Vector2.zero;
    m_isPartTouched = false;

    // Characters are never deleted. For any other part, its handlers are removed before the editor
    // removes it.
    if (m_isRecycleBinEntered && part.type != Part.Type.CHARACTER)
    {
      part.releaseTouchEventDown(_onPartTouchDown);
      part.releaseTouchEventUp(_onPartTouchUp);
      part.releaseTouchEventDrag(_onPartTouchDrag);
      m_sceneEditor.removePart(part);
    }
  }

  private void _onPartTouchDrag(Part part, Vector3 touchPos)
  {
    // The offset was stored as a Vector2, so the part's z comes from touchPos.z alone.
    part.transform.position = touchPos + (Vector3)m_partTouchOffset;
  }
}
