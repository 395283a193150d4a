/*
 * Two UI controllers. GameEditor opens one of its named stages at a given canvas sorting level,
 * and close undoes this. GameEvent runs an event panel. addResult builds one choice button per
 * outcome. Clicking an enabled button shows that outcome's ending, applies its effects to the
 * target player and removes every choice. Clicking the ending text then applies the stored
 * reaction. onEnter must run before any click, and a choice must be made before the ending text is
 * clicked, because both handlers use fields set by those steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public abstract class GameEditor : StageManager
{
    protected abstract bool onOpen(string stage);
    /// <summary>
    /// A null stage falls back to the default stage's name. An unknown name logs and returns false
    /// before the object is activated or any state changes.
    /// </summary>
    public bool open(int level, string stage = null)
    {
        if (stage == null)
        {
            stage = defaultStage.sName;
        }

        StageManager.Stage newStage;
        bool ret = m_stages.TryGetValue(stage, out newStage);
        if (!ret)
        {
            Debug.Log("Open " + sName + "error! not found " + stage + "!");
            return false;
        }

        gameObject.SetActive(true);

        // The stage is placed one layer above the caller's level: for example, level 3 gives
        // sorting order 4, which is also passed to enter.
        m_canvas.sortingOrder = level + 1;
        m_currentStage = newStage;
        m_currentStage.enter(m_canvas.sortingOrder);

        return true;
    }

    /// <summary>
    /// This expects a stage entered by a successful open. It leaves that stage, restores the
    /// default sorting order and hides the object.
    /// </summary>
    public void close()
    {
        m_currentStage.leave();
        m_currentStage = null;

        m_canvas.sortingOrder = m_defaultLevel;
        gameObject.SetActive(false);
    }
}

public class GameEvent : MonoBehaviour
{

    /// <summary>
    /// Holds one outcome as given to addResult. The button's click handler keeps it, and it is
    /// stored in m_result once chosen.
    /// </summary>
    public class Result
    {
        public bool enabled;
        public string title;
        public string ending;
        public string condition;
        public int reactionId;
        public List<int> effects;
    }

    public TBL_Event data;
    public RectTransform uiMainGroup;
    public RectTransform uiEndingGroup;
    public Image uiMainImage;
    public Text uiMainTitle;
    public Text uiMainText;
    public Text uiAuthor;
    public Text uiEndingText;
    public Text uiAttributeJudgeText;
    public Text uiAttributeFunctionText;
    public GridLayoutGroup uiResultButtonGrid;
    public Button objChooseButton;

    private Player m_target;
    private Result m_result;
    private AudioPlayer m_audioPlayer;
    
    /// <summary>
    /// These write-only properties forward straight to the UI elements.
    /// </summary>
    public Sprite mainImage { set { uiMainImage.sprite = value; } }
    public string mainTitle { set { uiMainTitle.text = value; } }
    public string mainText { set { uiMainText.text = value; } }
    /// <summary>
    /// Setting an author also shows the text's parent object, which nothing here hides again.
    /// </summary>
    public string Author {
        set {
            uiAuthor.transform.parent.gameObject.SetActive(true);
            uiAuthor.text = value;
        }
    }

    /// <summary>
    /// Each call adds one button to the grid. A disabled outcome still gets a button, but it is not
    /// interactable and is drawn faded.
    /// </summary>
    public void addResult(bool enabled, string title, string ending,string condition, int reactionId,List<int> effectList)
    {
        var res = new Result { enabled = enabled, title = title, ending = ending, condition = condition, reactionId = reactionId, effects = effectList};

        var btn = Instantiate(objChooseButton);
        btn.transform.SetParent(uiResultButtonGrid.transform, false);
        btn.interactable = enabled;

        var text = btn.transform.FindChild("title").GetComponent<Text>();
        var conditionText = btn.transform.FindChild("condition").GetComponent<Text>();
        text.text = res.title;
        conditionText.text = res.condition;
     
        // Alpha is scaled rather than replaced: a fully opaque title drops to 0.6 and the
        // condition text to 0.8.
        if (!enabled) {
            var c = text.color;
            c.a *= 0.6f;
            text.color = c;
            c = conditionText.color;
            c.a *= 0.8f;
            conditionText.color = c;
        }

        // The lambda captures this button and this Result, so each button reports its own outcome.
        EventTriggerListener.Get(btn.gameObject).onClick += () => {
            _onButtonClicked(btn, res);
        };
    }

    void Awake()
    {
        m_audioPlayer = GetComponent<AudioPlayer>();
    }

    void Update()
    {
        // The sound-effect volume is copied from the system settings every frame, so setting
        // changes apply at once.
        m_audioPlayer.volumeSystemRate = GameWorldManager.instance.system.audio_SoundEffectVolume;
    }

    public void onEnter(Player target) {
        m_target = target;
        m_audioPlayer.playAudio(0);
    }

    public void onMainImageClicked()
    {
        m_audioPlayer.playAudio(1);
    }

    public void onEndingTextClicked() {
        m_audioPlayer.playAudio(1);
        
        // m_result is only set by _onButtonClicked, so this relies on a choice having been made
        // first.
        m_target.reaction(m_result.reactionId, 100f);
    }

    void _onButtonClicked(Button btn, Result res) {
        if (!btn.interactable)
        {
            return;
        }
        m_audioPlayer.playAudio(1);
        
        uiEndingText.text = res.ending;
        uiAttributeJudgeText.text = res.condition;
        uiAttributeFunctionText.text = _functionText(res.effects,res.reactionId);
        m_target.AttributeRevise(res.effects);
        m_result = res;
        uiMainGroup.gameObject.SetActive(false);
        uiEndingGroup.gameObject.SetActive(true);

        // Destroying the grid removes all choice buttons, so only one outcome can be chosen per
        // event.
        Destroy(uiResultButtonGrid.gameObject);
    }

    /// <summary>
    /// Builds the effect summary for a choice. Effect names are joined by four spaces. An ID
    /// missing from the table is logged and skipped, and an ID of zero or less adds no name.
    /// Reaction text is then appended, and an empty result becomes a fixed fallback string.
    /// </summary>
    string _functionText(List<int> AttributeIdList,int  ReactionId = 0)
    {
        Dictionary<int, TBL_AttributeFunction> tbl = TableDataManager<TBL_AttributeFunction>.instance.getTbls(0);
        string renturnStr = string.Empty;
        for (int i = 0; i < AttributeIdList.Count; i++) 
        {
            int key = AttributeIdList[i];
            if(!tbl.ContainsKey(key))
            {
                Debug.LogError("检测到不存在的效果ID,配置错误");
                continue;
            }

            // The separator depends on position, not on what was written. For example, with [0, 5]
            // and ID 0 present in the table, the output is four spaces followed by the name for 5.
            if (i > 0)
                renturnStr = renturnStr + "    ";

            if (key > 0)
            {
                renturnStr = renturnStr + tbl[key].Name;
            }
               
        }

        // The four MBTI slots are tried in order, and only the first one the target matches
        // contributes. Its amusement and feeling values are multiplied by the target's rate for
        // that MBTI.
        if (ReactionId != 0)
        {
            Dictionary<int, TBL_Reaction> tblReaction = TableDataManager<TBL_Reaction>.instance.getTbls(0);
            if (tblReaction.ContainsKey(ReactionId))
            {
                if (m_target._checkMBTI(tblReaction[ReactionId].MBTI1))
                {
                    float rate = m_target._GetMBTIRate(tblReaction[ReactionId].MBTI1);
                    renturnStr += _ReactionText(tblReaction[ReactionId].Amusement1 * rate, tblReaction[ReactionId].Feeling1 * rate);
                }
                else if (m_target._checkMBTI(tblReaction[ReactionId].MBTI2))
                {
                    float rate = m_target._GetMBTIRate(tblReaction[ReactionId].MBTI2);
                    renturnStr += _ReactionText(tblReaction[ReactionId].Amusement2 * rate, tblReaction[ReactionId].Feeling2 * rate);
                }
                else if (m_target._checkMBTI(tblReaction[ReactionId].MBTI3))
                {
                    float rate = m_target._GetMBTIRate(tblReaction[ReactionId].MBTI3);
                    renturnStr += _ReactionText(tblReaction[ReactionId].Amusement3 * rate, tblReaction[ReactionId].Feeling3 * rate);
                }
                else if (m_target._checkMBTI(tblReaction[ReactionId].MBTI4))
                {
                    float rate = m_target._GetMBTIRate(tblReaction[ReactionId].MBTI4);
                    renturnStr += _ReactionText(tblReaction[ReactionId].Amusement4 * rate, tblReaction[ReactionId].Feeling4 * rate);
                }
            }
        }
        if (renturnStr == string.Empty)
            return "无任何属性修正";
        return renturnStr;
    }

    /// <summary>
    /// Each nonzero value adds two spaces and a label carrying a star level taken from its absolute
    /// value. Negative values are wrapped in a red rich-text color tag. For example, Amusement -30
    /// gives a red label using RankValueReturnStarLevel(30), while a value of 0 adds nothing.
    /// </summary>
    string _ReactionText(float Amusement, float Feeling)
    {
        string renturnStr = string.Empty;
        
        //基于年龄的修正值索引
        Dictionary<int, TBL_HumanAgeRate> tblAgeAttributeRevise = TableDataManager<TBL_HumanAgeRate>.instance.getTbls(0);
        
        bool canDisplayAmusement = true;
        bool canDisplayFeeling = true;

        if (Amusement != 0f && canDisplayAmusement)
        {
            renturnStr += "  ";
            if (Amusement < 0f)
            {
                renturnStr += ("<color=red>"+"娱乐值降低" + Func.RankValueReturnStarLevel(Mathf.Abs(Amusement))+"</color>");
            }
            else                
            {
                renturnStr += "娱乐值提升" + Func.RankValueReturnStarLevel(Mathf.Abs(Amusement));
            }

        }
        if (Feeling != 0f && canDisplayFeeling)
        {
            renturnStr += "  ";
            if (Feeling < 0f)
            {
                renturnStr += ("<color=red>" + "心情值降低" + Func.RankValueReturnStarLevel(Mathf.Abs(Feeling)) + "</color>");
            }
            else
            {
                renturnStr += "心情值提升" + Func.RankValueReturnStarLevel(Mathf.Abs(Feeling));
            }

        }
        return renturnStr;
    }
}
