/*
 * A Part with id 1000 and type ROAD. On Awake it works out its width and its two world-space end
 * points from its BoxCollider2D and transform. Its save and load hooks keep the SpriteRenderer
 * colour in BaseData.tag as four invariant-culture floats between '^' markers, such as
 * "^1,0.5,0,1^".
 */
using UnityEngine;

[AddComponentMenu("场景/路面")]
public class Road : Part
{
  // --- fields
  /// 路面宽度
  public float width;

  private BoxCollider2D bc;
  public Vector3 left = new Vector3();
  public Vector3 right = new Vector3();
  public Vector3 offset = new Vector3(0, 0, 0);

  // --- constructor
  public Road()
  {
    partId = 1000;
    m_type = Part.Type.ROAD;
  }

  // --- system method
  private void Awake()
  {
    bc = GetComponent<BoxCollider2D>();
    // The collider must be fetched before _onInit, because _onInit reads its size.
    _onInit();
  }

  private void Start()
  {
  }

  private void Update()
  {
  }

  public void getLine(ref Vector2 p0, ref Vector2 p1)
  {
  }

  // --- virtual methods
  protected override void _onInit()
  {
    // The width is the collider's width scaled by the x scale; for example, a size.x of 2 and a
    // scale of 3 give 6.
    width = bc.size.x * transform.localScale.x;
    var _xOffset = new Vector3(width * 0.5f, 0, 0);

    // Half the width is taken on either side of offset, passed with the z Euler angle to
    // Func.vectorRotate, and then shifted to the object's position.
    left = Func.vectorRotate((offset - _xOffset), transform.eulerAngles.z) + transform.position;
    right = Func.vectorRotate((offset + _xOffset), transform.eulerAngles.z) + transform.position;
  }

  protected override void _onLoad(Part.BaseData bd)
  {
    var tag = string.Empty;
    var sr = GetComponent<SpriteRenderer>();
    if (sr != null)
    {
      // begin is the index just after the first '^' and end is the index of the last one. For
      // "^1,0.5,0,1^" that is 1 and 10, which gives "1,0.5,0,1".
      var begin = bd.tag.IndexOf('^') + 1;
      var end = bd.tag.LastIndexOf('^');
      if (begin > -1 && end > begin)
      {
        tag = bd.tag.Substring(begin, end - begin);

        string[] cl = tag.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        // At least four comma-separated values are expected, and the invariant culture matches the
        // '.' decimal point that _onSave writes.
        sr.color = new Color(float.Parse(cl[0], ci), float.Parse(cl[1], ci), float.Parse(cl[2], ci), float.Parse(cl[3], ci));
      }
    }
  }

  protected override void _onSave(ref Part.BaseData bd)
  {
    // The markers are written even without a SpriteRenderer, which gives "^^". On load, end then
    // equals begin, so the colour is left alone.
    bd.tag = "^";
    var sr = GetComponent<SpriteRenderer>();
    if (sr != null)
    {
      var ci = System.Globalization.CultureInfo.InvariantCulture;
      bd.tag += sr.color.r.ToString(ci);
      bd.tag += "," + sr.color.g.ToString(ci);
      bd.tag += "," + sr.color.b.ToString(ci);
      bd.tag += "," + sr.color.a.ToString(ci);
    }
    bd.tag += "^";
  }
}
