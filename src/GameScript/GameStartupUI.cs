/*
 * Holds inspector references for the startup menu's buttons, the new-game confirmation panel and
 * the startup show.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameStartupUI : MonoBehaviour
{
    public Button uiNewGameBtn;
    public Button uiOldGameBtn;
    public Button uiNewGameYesBtn;
    public Button uiNewGameNoBtn;
    public RectTransform uiNewGameConfirm;

    public GameStartupShow startupShow;
}
