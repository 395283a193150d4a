/*
 * Holds references to the game scene's HUD widgets: the command field, the scene curtain, the
 * settings, goods-pack and speed-up buttons and movers, the buff button groups, the text readouts,
 * the attribute sliders with their star grids and fill images, and an audio player and text
 * roller. It has no logic of its own. Every field starts null until it is assigned in the Unity
 * inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameSceneUI : MonoBehaviour
{
    public InputField uiCommand = null;
    public Image uiSceneCurtain = null;

    public Button uiGameSettingBtn = null;
    public Button uiGoodsPackBtn = null;

    public Button uiSpeedUpHourBtn = null;
    public Button uiSpeedUpMinuteBtn = null;

    public UI_Mover uiSpeedUpMoverTop = null;
    public UI_Mover uiSpeedUpMoverBottom = null;

    public RectTransform uiTips = null;

    public RectTransform uiBuffBtnGroup = null;
    public RectTransform uiTaskBuffBtnGroup = null;

    public GridLayoutGroup uiBuffBtnGrid = null;
    public GridLayoutGroup uiTaskBuffBtnGrid = null;
    public RectTransform uiTaskBuffTarget = null;
    public Text uiTaskBuffUnfoldText = null;

    public Text uiAge = null;
    public Text uiSeason = null;
    public Text uiTime = null;
    public Text uiMoney = null;
    public Text uiHomeSalary = null;

    public Slider uiSurvival = null;
    public Slider uiHappiness = null;
    public Slider uiConstitution = null;
    public Slider uiWisdom = null;
    public Slider uiCharisma = null;

    public GridLayoutGroup uiConstitutionStar = null;
    public GridLayoutGroup uiWisdomStar = null;
    public GridLayoutGroup uiCharismaStar = null;

    public Image uiSurvivalFillBar = null;
    public Image uiHappinessFillBar = null;
    public Image uiConstitutionFillBar = null;
    public Image uiWisdomFillBar = null;
    public Image uiCharismaFillBar = null;

    // 声音播放管理器
    public AudioPlayer audioPlayer = null;
    // 文字滚动器
    public UI_AutoTextRoller uiTextRoller = null;

    /// <summary>
    /// Calls GetComponent on every read instead of caching, so it always returns the current
    /// sizeDelta. It needs a RectTransform on the same GameObject.
    /// </summary>
    public Vector2 size { get { return GetComponent<RectTransform>().sizeDelta; } }
}
