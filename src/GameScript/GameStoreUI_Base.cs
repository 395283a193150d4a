/*
 * Base class for store-style panels. It wires the close button, keeps the CanvasScaler's reference
 * resolution tied to the global UI zoom on Awake and every frame, and offers paging helpers that
 * split lists into pages of eight, create item widgets and toggle the page-turn buttons.
 * Subclasses hook in through _onAwake and _update, which run after the zoom check, and may
 * override onCloseBtnClicked. getItemActDesc builds coloured text lines for an item's attached
 * action and, in one condition case, for the skill it requires.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class GameStoreUIBase : MonoBehaviour
{
    /// <summary>
    /// Page capacity used by both list-splitting helpers.
    /// </summary>
    private const int onePageItemSpaceNum = 8;

    private CanvasScaler m_canvasScaler;
    private float m_uiZoomRate = 1.0f;

    public Button uiBtnClose;

    /// <summary>
    /// Called once for each created widget, with the page number, the widget's index within that
    /// page and the widget itself.
    /// </summary>
    public delegate void onPageUIUpdate(int pageNum, int itemIdx, GameObject uiItem);

    void Awake()
    {
        EventTriggerListener.Get(uiBtnClose.gameObject).onClick += () =>
        {
            onCloseBtnClicked();
        };

        m_canvasScaler = GetComponent<CanvasScaler>();

        if (m_canvasScaler != null)
        {
            GameWorldManager.SystemConfig system = GameWorldManager.instance.system;
            if (system != null)
            {
                // m_uiZoomRate starts at 1.0, so the resolution only changes when the config
                // differs. For example, a rate of 1.3 gives about 1477×831, which makes the UI
                // larger.
                if (m_uiZoomRate != system.ui_zoomRate)
                {
                    m_uiZoomRate = system.ui_zoomRate;
                    m_canvasScaler.referenceResolution = new Vector2(1920, 1080) / m_uiZoomRate;
                }
            }
        }
        
        _onAwake();
    }

    protected virtual void _onAwake()
    { }

    void Update()
    {
        if (m_canvasScaler != null)
        {
            GameWorldManager.SystemConfig system = GameWorldManager.instance.system;
            // Re-checked every frame, so a zoom change made while the panel is open takes effect
            // immediately.
            if (m_uiZoomRate != system.ui_zoomRate)
            {
                m_uiZoomRate = system.ui_zoomRate;
                m_canvasScaler.referenceResolution = new Vector2(1920, 1080) / m_uiZoomRate;
            }
        }
        _update();
    }

    protected virtual void _update()
    { }

    protected void _clearChildren(GameObject parent)
    {
        // Destroy is deferred until the end of the frame, so the children still exist under the
        // parent for the rest of this frame.
        foreach (Transform child in parent.transform)
        {
            if (child != parent.transform)
                Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Produces the item counts per page. For example, 19 gives [8, 8, 3], 16 gives [8, 8] and 0
    /// gives an empty list. result must already be a list, because it is cleared rather than
    /// replaced.
    /// </summary>
    protected void _buildSpaceList(int count, ref List<int> result)
    {
        result.Clear();

        int space = count / onePageItemSpaceNum;
        int subSpace = count % onePageItemSpaceNum;

        for (int i = 0; i < space; ++i)
            result.Add(onePageItemSpaceNum);

        if (subSpace > 0)
            result.Add(subSpace);
    }

    /// <summary>
    /// Splits the items themselves in the same way. With 19 items, index runs on across the pages,
    /// giving source[0..7], [8..15] and [16..18].
    /// </summary>
    protected void _buildItemList<T>(List<T> source, ref List<List<T>> result)
    {
        result.Clear();

        int space = source.Count / onePageItemSpaceNum;
        int subSpace = source.Count % onePageItemSpaceNum;

        int index = 0;
        for (int i = 0; i < space; ++i)
        {
            List<T> oneData = new List<T>();
            for (int j = 0; j < onePageItemSpaceNum; ++j)
            {
                oneData.Add(source[index++]);
            }

            result.Add(oneData);
        }

        if (subSpace > 0)
        {
            List<T> subData = new List<T>();
            for (int i = 0; i < subSpace; ++i)
            {
                subData.Add(source[index++]);
            }

            result.Add(subData);
        }
    }

    protected List<UITextData> getItemActDesc(TBL_Item item)
    {
        List<UITextData> uiTextDataList = new List<UITextData>();

        // An ActionId of 0, or an id missing from the action table, yields an empty list.
        if (item.ActionId != 0)
        {
            UITextData uiTextData = new UITextData();
            Dictionary<int, TBL_Action> actMap = TableDataManager<TBL_Action>.instance.getTbls(0);
            if (actMap.ContainsKey(item.ActionId))
            {
                TBL_Action act = actMap[item.ActionId];

                uiTextData.color = Color.blue;
                uiTextData.fontSize = 28;

                string starStr = string.Empty;
                uiTextData.text = "附加行为:" + act.Name;
                // One star per action level; level 3 appends "★★★".
                for (int j = 1; j <= act.Level; ++j)
                {
                    starStr += "★";
                }
                uiTextData.text += starStr;
                uiTextDataList.Add(uiTextData);

                if (act.ConId != 0)
                {
                    Dictionary<int, TBL_ConditionFunction> conFuncMap = TableDataManager<TBL_ConditionFunction>.instance.getTbls(0);
                    if (conFuncMap.ContainsKey(act.ConId))
                    {
                        TBL_ConditionFunction conFunc = conFuncMap[act.ConId];

                        // The skill line is added only when MainCon1 equals 3 and SubCon1 resolves
                        // to a player attribute of type AttributeLevel.
                        if (conFunc.MainCon1 == 3)
                        {
                            AttributeObject attr = GameWorld.Player.getAttributeByEnum(conFunc.SubCon1);
                            if (attr != null)
                            {
                                AttributeLevel attrLv = attr as AttributeLevel;
                                if (attrLv != null)
                                {
                                    UITextData uiTextData_ = new UITextData();

                                    // Green when the player's level lies inside
                                    // MinValue1..MaxValue1 inclusive, red otherwise. The stars
                                    // that follow show MinValue1.
                                    if (attrLv.level >= conFunc.MinValue1 && attrLv.level <= conFunc.MaxValue1)
                                    {
                                        uiTextData_.color = new Color(0,0.35f,0);
                                    }
                                    else
                                    {
                                        uiTextData_.color = Color.red;
                                    }
                                    uiTextData_.fontSize = 28;

                                    string starStr_ = string.Empty;
                                    uiTextData_.text = "需求技能:" + attrLv.titleName;
                                    for (int j = 1; j <= conFunc.MinValue1; ++j)
                                    {
                                        starStr_ += "★";
                                    }
                                    uiTextData_.text += starStr_;
                                    uiTextDataList.Add(uiTextData_);
                                }
                            }
                        }
                    }
                }
            }
        }
        return uiTextDataList;
    }

    /// <summary>
    /// Appends childrenCount copies of the template without removing existing children. Passing
    /// false to SetParent keeps each copy's local layout values under the parent.
    /// </summary>
    protected void _updatePageUI(int pageNum, int childrenCount, GameObject childrenTemplate, GameObject parent, onPageUIUpdate del = null)
    {
        for (int j = 0; j < childrenCount; ++j)
        {
            GameObject uiItem = Instantiate(childrenTemplate);
            uiItem.transform.SetParent(parent.transform, false);
            if(del != null) del(pageNum, j, uiItem);
        }
    }

    protected void _updatePageNumUI(int pageNum, int maxPageCount, Text uiTextPageNum, GameObject uiBtnTurnLeft, GameObject uiBtnTurnRight)
    {
        // pageNum is zero-based, so the label shows pageNum + 1. Left shows only after the first
        // page and right only when more pages follow: with 3 pages, page index 1 shows both
        // buttons and index 2 hides right.
        uiTextPageNum.text = (pageNum + 1).ToString();

        if (pageNum > 0)
        {
            uiBtnTurnLeft.SetActive(true);
        }
        else
        {
            uiBtnTurnLeft.SetActive(false);
        }

        if (maxPageCount > (pageNum + 1))
        {
            uiBtnTurnRight.SetActive(true);
        }
        else
        {
            uiBtnTurnRight.SetActive(false);
        }
    }

    public virtual void onCloseBtnClicked()
    {
        // The player's current action is force-stopped before the panel goes away.
        GameWorld.Player.actController.stopAction(ActionController.InterruptType.Compel, false);

        Player player = GameWorld.Player;
        // When the player is inside a goods object, speed-up is locked and the action UI returns
        // to the Pack or Goods state, chosen by that object's userPackActionEnabled.
        if (player.currentEnterGoods != null)
        {
            GameWorldManager world = GameWorldManager.instance;

            world.system.speedUpLock = true;

            player.setActionUIState(player.currentEnterGoods.userPackActionEnabled ? Player.ActionUIState.Pack : Player.ActionUIState.Goods);
        }

        Destroy(gameObject);
    }
}
