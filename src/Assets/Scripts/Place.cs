/*
 * A Part of type PLACE that holds at most one Goods item, accepted only if its classID is listed
 * in placeTypeList. The serializable Info is exposed through tempData, and its binary load/save
 * hooks add nothing to the stream.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class Place : Part {
    [System.Serializable]
    public class Info
    {
        public string goodsObjName;
    }

    public Vector2 placeOffset;
    public int defaultGoodsId;            // goods in this place, (0 means no goods default)

    public Info info;

    /// <summary>
    /// These are the allowed Goods classIDs; if the list is empty, place rejects everything.
    /// </summary>
    public List<int> placeTypeList = new List<int>();

    private Goods m_currentGoods;
    public Goods currentGoods { get { return this.m_currentGoods; } }

    public Place() {
        this.m_type = Type.PLACE;
        this.partId = 4000;
    }

    /// <summary>
    /// In the setter, any value that is not an Info becomes null through the "as" cast.
    /// </summary>
    public override object tempData {
        get {
            return info;
        }
        set {
            info = value as Info;
        }
    }

	// Use this for initialization
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// A goods with classID 7 is accepted only if 7 is in placeTypeList. An accepted item replaces
    /// any current one without further checks.
    /// </summary>
    public bool place(Goods goods) {
        if(goods == null || !this.placeTypeList.Contains(goods.classID)) {
            return false;
        }
        this.m_currentGoods = goods;
        return true;
    }

    protected override void _onLoad(BinaryReader reader) {
    }
    protected override void _onSave(BinaryWriter writer) {
    }
}
