using UnityEngine;
using System.IO;

[AddComponentMenu("场景/楼梯")]
public class Stair : Part
{
    public bool reversed; //!下行楼梯

    public Transform m_topTrans;//!顶点对象
    public Transform m_buttomTrans;//!底点对象

    public Stair()
        : base()
    {
        m_type = Type.STAIR;
        partId = 2000;
    }

    public Vector2 top
    {
        get { return m_topTrans.position; }
    }

    public Vector2 buttom
    {
        get { return m_buttomTrans.position; }
    }

    void Awake()
    {
        _onInit();
    }

    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// 显示编辑标记
    /// </summary>
    public void setEndpointActive(bool isActive)
    {
        m_topTrans.gameObject.SetActive(isActive);
        m_buttomTrans.gameObject.SetActive(isActive);
    }

    protected override void _onInit()
    {
        setEndpointActive(false);
    }

    protected override void _onLoad(BinaryReader reader)
    {
    }

    protected override void _onSave(BinaryWriter writer)
    {
    }
}
