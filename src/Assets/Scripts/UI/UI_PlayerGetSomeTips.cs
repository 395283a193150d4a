using UnityEngine;
using UnityEngine.UI;

public class UI_PlayerGetSomeTips : MonoBehaviour
{
    /// <summary>
    /// 這個 Tips 可存在多久
    /// </summary>
    public float MaxLifeTime;

    /// <summary>
    /// 當超過這個時間開始執行 Fade ，開始後會持續執行 FadeRate 直到 Tips 刪除
    /// </summary>
    public float StartFadeTime;

    /// <summary>
    /// Tips 上升速度
    /// </summary>
    public float UpSpeed;

    /// <summary>
    /// Tips Fade 效果
    /// </summary>
    public float FadeRate;

    /// <summary>
    /// Tips 圖示
    /// </summary>
    public Image UseIcon;

    /// <summary>
    /// Tips 標題，但因為 UI 設計概念問題，不會用到這一項
    /// </summary>
    public Text TipsTitle;

    /// <summary>
    /// Tips 2 行訊息
    /// </summary>
    public Text TipsDesc;

    /// <summary>
    /// 所有提示訊息用的圖片
    /// </summary>
    public Sprite[] IconType;

    private float CountTime;
  
	// Use this for initialization
	void Start ()
    {

	}
	
	// Update is called once per frame
	void Update () 
    {
        // CountTime adds up Time.deltaTime from the first Update onward.
        if (CountTime >= MaxLifeTime)
            Destroy(transform.gameObject);
        else
        {
            if (CountTime >= StartFadeTime)
            {
                // The root object must carry an Image component.
                Image mainImage = GetComponent<Image>();

                // FadeRate is subtracted every frame and is not scaled by deltaTime, so the fade
                // speed follows the frame rate.
                mainImage.color = new Color(mainImage.color.r, mainImage.color.g, mainImage.color.b, mainImage.color.a - FadeRate);

                // Only direct children are faded; deeper descendants keep their alpha.
                foreach (Transform child in transform)
                {
                    Image childImage = child.GetComponent<Image>();
                    if (childImage != null)
                        childImage.color = new Color(childImage.color.r, childImage.color.g, childImage.color.b, childImage.color.a - FadeRate);

                    Text childText = child.GetComponent<Text>();
                    if (childText != null)
                        childText.color = new Color(childText.color.r, childText.color.g, childText.color.b, childText.color.a - FadeRate);

                }
            }
            transform.localPosition += new Vector3(0, UpSpeed * Time.deltaTime, 0);
            CountTime += Time.deltaTime;

        }
	}

    /// <summary>
    /// 因為選項太多了，改成 int Type 呼叫我們定義好的圖
    /// </summary>
    public void SetTips(int Type, string Title, string Desc)
    {
        // Type is a 0-based index into IconType.
        UseIcon.sprite = IconType[Type];
        TipsTitle.text = Title;
        TipsDesc.text = Desc;
    }

}
