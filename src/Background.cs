/*
 * A scene part that saves its SpriteRenderer tint in the tag as ^r,g,b,a^ with invariant-culture
 * numbers, and restores it on load except in scene maker mode.
 */
using UnityEngine;

[AddComponentMenu("场景/背景组件")]
public class Background : Part {

    void Start () {
	
	}
	
	void Update () {
	}

    public Background()
    {
        m_type = Type.BACKGROUND;
        partId = 10000;
    }

    protected override void _onLoad(BaseData bd)
    {
        if (GameWorldManager.instance.SceneMakerMode)
        {
            return;
        }

        string tag = string.Empty;
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            // With no '^', beginIdx is 0 and endIdx is -1. The empty ^^ written when there is no
            // SpriteRenderer gives 1 and 1. Both cases skip parsing.
            int beginIdx = bd.tag.IndexOf('^') + 1;
            int endIdx = bd.tag.LastIndexOf('^');
            if (beginIdx > -1 && endIdx > beginIdx)
            {
                tag = bd.tag.Substring(beginIdx, endIdx - beginIdx);
                string[] str = tag.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
                // Exactly four comma-separated numbers are expected; fewer make the indexing
                // throw.
                sr.color = new Color(float.Parse(str[0], ci), float.Parse(str[1], ci), float.Parse(str[2], ci), float.Parse(str[3], ci));
            }
        }
    }

    protected override void _onSave(ref BaseData bd)
    {
        // The whole tag is overwritten, so anything else stored in it is lost.
        bd.tag = "^";
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            bd.tag += sr.color.r.ToString(ci);
            bd.tag += "," + sr.color.g.ToString(ci);
            bd.tag += "," + sr.color.b.ToString(ci);
            bd.tag += "," + sr.color.a.ToString(ci);
        }
        bd.tag += "^";
    }
}
