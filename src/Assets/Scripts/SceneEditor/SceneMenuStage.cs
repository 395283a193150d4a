/*
 * A stage with no behaviour: initialisation always succeeds and every other stage hook does
 * nothing.
 */
using UnityEngine;
using static StageManager;
using UnityEngine.UI;

public class SceneMenuStage : Stage
{
    protected override bool _onInit()
    {
        return true;
    }
    protected override void _onRelease()
    {
    }
    protected override void _onEnter()
    {
    }
    protected override void _onLeave()
    {
    }
    protected override void _onUpdate(float deltaTime)
    {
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
}
