/*
 * A store component holding a cost-mode flag, a goods-pack reference and a price ratio. It defines
 * no behaviour of its own.
 */
using UnityEngine;

public class GameStore : MonoBehaviour
{
    public bool costMode = false;
    private bool m_costMode;
    private GoodsPack m_pack;

    //大于1则价格上涨；小于1则下跌
    public float costRatio = 1.0f;

    void Start()
    {
        
    }

    void Update()
    {

    }
}
