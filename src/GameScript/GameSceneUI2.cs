/*
 * Holds references to the widgets of an alternate scene layout. Besides the command field, curtain
 * and buttons, it links the skill, map, event and pack panels, a day-night dial and six need icons
 * in place of survival and happiness sliders. It defines no behaviour, and every field stays null
 * until it is assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameSceneUI2 : MonoBehaviour
{
    public InputField uiCommand = null;
    public Image uiSceneCurtain = null;

    // UI组件
    public SkillUI uiSkill = null;
    public GameMap uiMap = null;
    public GameEventUI_Frame uiEvent = null;
    public GameStoreUI_Pack uiPack = null;

    public Button uiGameSettingBtn = null;
    public Button uiGoodsPackBtn = null;
    public Button uiMapBtn = null;
    public Button uiSkillBtn = null;

    public Button uiSpeedUpHourBtn = null;
    public Button uiSpeedUpMinuteBtn = null;

    public RectTransform uiTips = null;

    public RectTransform uiBuffBtnGroup = null;

    public GridLayoutGroup uiBuffBtnGrid = null;

    public Text uiAge = null;
    public Text uiSeason = null;
    public Text uiTime = null;
    public UI_DialPlate uiDayNight = null;

    public Slider uiConstitution = null;
    public Slider uiWisdom = null;
    public Slider uiCharisma = null;

    public GridLayoutGroup uiConstitutionStar = null;
    public GridLayoutGroup uiWisdomStar = null;
    public GridLayoutGroup uiCharismaStar = null;

    public UI_NeedIcon uiNeedHunger = null;
    public UI_NeedIcon uiNeedSleep = null;
    public UI_NeedIcon uiNeedClean = null;
    public UI_NeedIcon uiNeedAmusement = null;
    public UI_NeedIcon uiNeedFeeling = null;
    public UI_NeedIcon uiNeedSex = null;


    // 声音播放管理器
    public AudioPlayer audioPlayer = null;
    // 文字滚动器
    public UI_AutoTextRoller uiTextRoller = null;

    /// <summary>
    /// Looks up the RectTransform on each access rather than caching it, and returns its current
    /// sizeDelta.
    /// </summary>
    public Vector2 size { get { return GetComponent<RectTransform>().sizeDelta; } }
}
