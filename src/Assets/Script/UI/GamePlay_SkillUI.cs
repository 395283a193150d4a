using UnityEngine;
using UnityEngine.UI;

public class SkillUI : MonoBehaviour
{
    public delegate void onSkillBtnDown(Skill sk);
    public delegate void onSkillBtnUp();

    public RectTransform skillItem;
    public RectTransform upRankItem;
    public GameObject star;
    public Sprite ConstitutionImage;
    public Sprite WisdomImage;
    public Sprite CharismaImage;
    public Sprite UpBigImage;
    public Sprite UpMiddleImage;
    public Sprite UpSmallImage;
    public GridLayoutGroup mainGrid;
    private SkillManager m_skillManager;
    /// <summary>
    /// Indexed by skill level, so levels above 10 are out of range. From level 1 each value is
    /// about 1.5 times the previous one.
    /// </summary>
    private double[] BasicUpRankValue = {0, 200, 300, 450, 675, 1000, 1500, 2250, 3375, 5000, 7500}; 

    public void init(SkillManager sm)
    {
        m_skillManager = sm;
    }

    public void onUIUpdate(onSkillBtnDown downDel, onSkillBtnUp upDel)
    {
        //清空
        for (int i = 0; i < mainGrid.transform.childCount; ++i)
        {
            // Destroy takes effect after this frame, so childCount does not shrink while the loop
            // runs.
            Destroy(mainGrid.transform.GetChild(i).gameObject);
        }

        foreach (string skillName in this.m_skillManager.skillDict.Keys)
        {
            Skill sk = m_skillManager.skillDict[skillName]; //获取当前技能

            if (sk.visible)
            {
                var newItem = Instantiate(skillItem);
                _setSkillItem(newItem, sk);
                newItem.transform.SetParent(this.mainGrid.transform,false);
                // sk is declared inside the loop body, so each handler keeps its own skill.
                EventTriggerListener.Get(newItem.gameObject).onDown   += delegate {  downDel(sk); };
                EventTriggerListener.Get(newItem.gameObject).onUp     += delegate { upDel();   };
            }
        }
    }

    public void close()
    {
        gameObject.SetActive(false);
    }

    private void _setSkillItem(RectTransform item, Skill sk)
    {
        //设置技能图标
        SpriteRenderer skillIconSprite = PrefabFactory.instance.create<SpriteRenderer>(DataPathManager.resPrefabLoadPath + "SkillIcon/" + sk.subData.icon);
        var image = item.FindChild("UI_Image_SkillIcon").GetComponent<Image>();
        image.sprite = skillIconSprite.sprite;
        Destroy(skillIconSprite.gameObject);

        //设置技能名
        var name = item.FindChild("UI_Text_SkillName").GetComponent<Text>();
        name.text = sk.skillName;

        //设置技能等级
        var StarArea = item.FindChild("UI_StarArea").GetComponent<GridLayoutGroup>();
        for (int i = 0; i < sk.level; i++)
        {
            var stars = Instantiate(star);
            stars.transform.SetParent(StarArea.transform);
        }

        //设置经验区
        var ExpBar = item.FindChild("UI_Slider_ExpBar").GetComponent<Slider>();
        // For example, 30 of 120 experience fills the bar to 0.25.
        ExpBar.value = (float)sk.currentExp / (float)sk.nextMaxExp;

        //设置属性提升区
        var UpRankArea = item.FindChild("UI_UpRankArea").GetComponent<GridLayoutGroup>();

        foreach (Skill.EffectResult Se in sk.effectResultList)
        {
            // These titles must match obj.titleName exactly and the branches in _setUpRankItem.
            if ( Se.obj.titleName == "体质"|| Se.obj.titleName == "智慧" || Se.obj.titleName == "魅力"  )
            {
                var upRank = Instantiate(upRankItem);
                _setUpRankItem(upRank, Se, sk.level);
                upRank.parent = UpRankArea.transform;
            }
        }
    }

    private void _setUpRankItem(RectTransform item, Skill.EffectResult Se, int Level)
    {
        
        var statImage = item.FindChild("UI_Image_Stat").GetComponent<Image>();
        var rankImage = item.FindChild("UI_Image_Rank").GetComponent<Image>();

        if (Se.obj.titleName == "体质")
        {
            statImage.sprite = ConstitutionImage;            
        }
        else if (Se.obj.titleName == "智慧")
        {
            statImage.sprite = WisdomImage;            
        }
        else if (Se.obj.titleName == "魅力")
        {
            statImage.sprite = CharismaImage;          
        }

        // At level 3 the base is 450, so a value below 299.25 is small, below 598.5 is middle, and
        // anything higher is big.
        if (Se.value / BasicUpRankValue[Level] < 0.665)
        {
            rankImage.sprite = UpSmallImage;
        }
        else if (Se.value / BasicUpRankValue[Level] < 1.33)
        {
            rankImage.sprite = UpMiddleImage;
        }
        else
        {
            rankImage.sprite = UpBigImage;
        }
    }
}
