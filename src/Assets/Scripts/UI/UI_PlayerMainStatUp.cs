/*
 * Drives a floating experience bubble that rises at a random speed and grows in proportion to the
 * square root of the experience added through AddExp, so its area tracks experience times
 * AreaRate. When its lifetime runs out, or it grows past MaxLagerSize after MinAliveTime, it
 * spawns EndFx at its size and destroys itself. Start scales the lifetime by a random factor of
 * 0.8 to 1.2. Each Update calls SetBodySize, which resizes the main rect and optional child rect
 * and speeds the Animation with size, capped at MaxAnimSpeed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_PlayerMainStatUp : MonoBehaviour
{
    /// <summary>
    /// 這個物件自動消滅的時間長度
    /// </summary>
    public float MaxLifeTime;
    /// <summary>
    /// 這個物件上升速度最小值，速度為隨機產生
    /// </summary>
    public float MinUpSpeed;
    /// <summary>
    /// 這個物件上升速度最大值
    /// </summary>
    public float MaxUpSpeed;

    /// <summary>
    /// 這個物件的面積、經驗值比率
    /// </summary>
    public float AreaRate;

    /// <summary>
    /// 動畫系數，系數越大效果越慢
    /// </summary>
    public float AnimRate;

    /// <summary>
    /// 動畫最大速度
    /// </summary>
    public float MaxAnimSpeed;

    /// <summary>
    /// 這個物件最大漲幅，超過後會刪除並產生結尾特效代表這個經驗值已經用完
    /// </summary>
    public float MaxLagerSize;

    /// <summary>
    /// 這個物件最小尺寸，吵架扣除會有負數，所以用最下尺寸代替
    /// </summary>
    public float MinSize;

    /// <summary>
    /// 這個物件最小存在時間，用來避免1.負數吵架時的 if 判斷 2.大幅度漲幅緣故導致跳過主屬性框時間
    /// </summary>
    public float MinAliveTime;

    /// <summary>
    /// 刪除前會產生的結尾特效
    /// </summary>
    public GameObject EndFx;

    /// <summary>
    /// 如果這個 Prefab 物件有多層，有需要調整大小的子層請放在這裡
    /// </summary>
    public RectTransform ChildRt;

    private float UpSpeed;
    private float CountTime;
    private bool Swing;

    private Animation anim;

    private RectTransform MainRt;

    private RectTransform FxRt;

    private double HandleExp;

    private float CurrentSize;

    private float ParentChildSizeRate;

    private float BoomFxSizeRate;


    // Use this for initialization
    void Start()
    {
        //刷新的時候立即決定上升速度與擺動方向
        UpSpeed = Random.Range(MinUpSpeed, MaxUpSpeed);
        // Integer Random.Range excludes its upper bound, so this yields 0 or 1 for an even Swing
        // choice.
        int RandomNumber = Random.Range(0, 2);
        Swing = RandomNumber==1?(true):(false);

        //尺寸調整相關，計算比率
        MainRt = this.GetComponent<RectTransform>();
        if (ChildRt != null)
        {
            // Child width as a fraction of the main width, kept by SetBodySize; a child of 80 in a
            // main of 100 gives 0.8.
            ParentChildSizeRate = ChildRt.sizeDelta.x / MainRt.sizeDelta.x;
        }
        anim = this.GetComponent<Animation>();

        //結尾特效相關，計算比率
        if (EndFx != null)
        {
            FxRt = EndFx.GetComponent<RectTransform>();
            // Height-to-width ratio of the effect, so the spawned copy keeps its aspect.
            BoomFxSizeRate = FxRt.sizeDelta.y / FxRt.sizeDelta.x;
        }

        MaxLifeTime *= Random.Range(0.8f, 1.2f); // <- 隨機修正 主屬性框消失時間 0.8~1.2
	}

    // Update is called once per frame
    void Update()
    {
        // The size exit also needs MinAliveTime to have passed, so a bubble that is large from its
        // first frame still lives that long.
        if (CountTime >= MaxLifeTime || (CurrentSize > MaxLagerSize && CountTime > MinAliveTime))
        {
            if (EndFx != null)
            {
                GameObject FxBomb = Instantiate(EndFx);
                FxBomb.transform.SetParent(this.transform.parent, false);
                FxBomb.transform.localPosition = this.transform.localPosition;

                RectTransform FxBombRt = FxBomb.GetComponent<RectTransform>();
                // The effect is 1.8 times the bubble size; a size of 50 with ratio 1 gives 90 by
                // 90.
                FxBombRt.sizeDelta = new Vector2(CurrentSize * 1.8f, CurrentSize * BoomFxSizeRate * 1.8f); //補差距

                //亂調
                if (EndFx.name == "Anim_StatUpExplode")
                {
                    // Only for the effect with that name, the bubble's color is copied with alpha
                    // set to 0.8.
                    Color FxColor = this.GetComponent<Image>().color;
                    FxBomb.GetComponent<Image>().color = new Color(FxColor.r, FxColor.g, FxColor.b, .8f);
                }
                
            }
            //刪除本身
            Destroy(this.transform.gameObject);
        }
        else
        {
            //經驗值上升
            this.transform.localPosition += new Vector3(0.0f, UpSpeed * Time.deltaTime, 0.0f);
            
            CountTime += Time.deltaTime;

            SetBodySize();
        }

    }   

    /// <summary>
    /// 增加 經驗值進 交由這個物件處理
    /// </summary>
    public void AddExp(double AddExp)
    {
        // Only accumulates; size follows on the next Update. Negative amounts reduce the total.
        HandleExp += AddExp;
    }

    /// <summary>
    /// 調整經驗值過大時的尺寸問題
    /// </summary>
    private void SetBodySize()
    {
        // While total experience is zero or negative, size and animation speed keep their last
        // values; CurrentSize stays 0 until then, so the size exit cannot trigger.
        if (HandleExp <= 0)
            return;

        //每次更新都要花時間計算圖片大小，把這部分移交給原本就有的 Update
        CurrentSize = Mathf.Sqrt((float)(HandleExp * AreaRate));

        //這裡也要修正最小值限制
        if (CurrentSize < MinSize)
            CurrentSize = MinSize;

        // Example: HandleExp 100 and AreaRate 4 give sqrt(400) = 20, raised to MinSize if smaller,
        // and applied to both axes.
        MainRt.sizeDelta = new Vector2(CurrentSize, CurrentSize);

        //會有多層現象的位子，順便調整尺寸
        if (ChildRt != null)
        {
            ChildRt.sizeDelta = new Vector2(CurrentSize * ParentChildSizeRate, CurrentSize * ParentChildSizeRate);
        }

        //改成動畫延遲現象修改
        float ChangeAnimSpeed = CurrentSize / AnimRate;
        
        // Example: size 30 with AnimRate 10 gives speed 3, capped at MaxAnimSpeed.
        if (ChangeAnimSpeed > MaxAnimSpeed)
            ChangeAnimSpeed = MaxAnimSpeed;

        // Sets speed on the state of the default clip, so the object needs an Animation with a
        // clip assigned.
        anim[anim.clip.name].speed = ChangeAnimSpeed;
    }

}
