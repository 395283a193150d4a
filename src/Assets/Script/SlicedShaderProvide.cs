using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class SlicedShaderProvide: MonoBehaviour
{
    Material _d_material;
    SpriteRenderer _d_SpreiteRender;
    #region 变量
    [ContextMenu("Create Single Material")]
    void CreateSingleMaterial() {
        d_Spriterender.sharedMaterial = new Material(Shader.Find("veldeTro/Sprites-Sliced"));
        _d_material = null;
    }


    /// <summary>
    /// 运行后的shader材质
    /// </summary>
    Material d_material
    {
        get {
            if (d_Spriterender == null) {
                _d_material = null;
                return null;
            }
            if (_d_material == null) {
                d_Spriterender.sharedMaterial = new Material(Shader.Find("veldeTro/Sprites-Sliced"));
                _d_material = d_Spriterender.sharedMaterial;
            }
            return _d_material;
        }
    }

    SpriteRenderer d_Spriterender {
        get { 

            if (_d_SpreiteRender == null) {
                _d_SpreiteRender = this.GetComponent<SpriteRenderer>();
            } 
            return _d_SpreiteRender;
        }
    }
    #endregion

    void Update() {
        d_SetShaderData();
    }

    void d_SetShaderData() {
        if (d_Spriterender == null || d_Spriterender.sprite == null)
            return;


        //左，右，上，下（包含border）
        float nSpLeft = d_Spriterender.sprite.textureRect.xMin / d_Spriterender.sprite.texture.width;
        d_material.SetFloat("_ll", nSpLeft);
        float nSpRight = d_Spriterender.sprite.textureRect.xMax / d_Spriterender.sprite.texture.width;
        d_material.SetFloat("_rl", nSpRight);

        float nSpTop = d_Spriterender.sprite.textureRect.yMax / d_Spriterender.sprite.texture.height;
        d_material.SetFloat("_tl", nSpTop);
        float nSpBottom = d_Spriterender.sprite.textureRect.yMin / d_Spriterender.sprite.texture.height;
        d_material.SetFloat("_bl", nSpBottom);

        float cLeft = (d_Spriterender.sprite.textureRect.xMin + d_Spriterender.sprite.border.x) / d_Spriterender.sprite.texture.width;
        d_material.SetFloat("_l", cLeft);
        float cRight = (d_Spriterender.sprite.textureRect.xMax - d_Spriterender.sprite.border.z) / d_Spriterender.sprite.texture.width;
        d_material.SetFloat("_r", cRight);
        float cTop = (d_Spriterender.sprite.textureRect.yMax - d_Spriterender.sprite.border.w) / d_Spriterender.sprite.texture.height;
        d_material.SetFloat("_t", cTop);
        float cBottom = (d_Spriterender.sprite.textureRect.yMin + d_Spriterender.sprite.border.y) / d_Spriterender.sprite.texture.height;
        d_material.SetFloat("_b", cBottom);

        d_material.SetFloat("_sx", transform.localScale.x);
        d_material.SetFloat("_sy", transform.localScale.y);

    }
}
