/*
 * Fills a stretched sprite's width with a centred row of child copies, then hides the original
 * renderer. init records the sprite's size at unit scale and rebuilds the children, so it needs
 * the renderer found in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RepeatSprite : MonoBehaviour
{
  private SpriteRenderer _sprite;
  private Vector2 _spriteSize;
  private float _scale;

  private void Awake()
  {
    _sprite = GetComponent<SpriteRenderer>();
  }

  private void Start()
  {
  }

  public void init()
  {
    // Dividing the bounds by local scale gives the size at scale 1: bounds 6 wide at x scale 3
    // give 2.
    _spriteSize = new Vector2(_sprite.bounds.size.x / transform.localScale.x, _sprite.bounds.size.y / transform.localScale.y);
    _update();
  }

  private void _update()
  {
    _scale = transform.localScale.x;
    // 每次刷新删掉之前的复制选项
    for (int i = transform.childCount - 1; i >= 0; --i)
      UnityEngine.Object.DestroyImmediate(transform.GetChild(i).gameObject);

    // A template object is built, cloned once per tile, then destroyed.
    var d = new GameObject();
    var ds = d.AddComponent<SpriteRenderer>();
    d.transform.position = transform.position;
    ds.sprite = _sprite.sprite;

    GameObject newObj;
    // Bounds 6 with tile width 2 give xCount 3 + 1 = 4, and the first tile sits 1.5 tile widths
    // left of centre.
    var xCount = (int)(_sprite.bounds.size.x / _spriteSize.x) + 1;
    var p = transform.position - new Vector3((xCount - 1) * 0.5f * _spriteSize.x, 0, 0);
    for (int i = 0, end = xCount; i < end; ++i)
    {
      newObj = Instantiate(d);
      newObj.transform.position = p + new Vector3(_spriteSize.x, 0, 0) * i;
      newObj.transform.localScale = new Vector3(1f, transform.localScale.y, 1f);
      newObj.transform.parent = transform;
    }
    UnityEngine.Object.DestroyImmediate(d);

    _sprite.enabled = false;
  }

  private void OnGUI()
  {
  }
}
