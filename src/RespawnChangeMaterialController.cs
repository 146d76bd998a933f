/*
 * Copies four serialized values into the Image's material every frame, in edit mode as well, so
 * the mask rotation, mask position and red and blue colour scales follow whatever sets those
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class RespawnChangeMaterialController : MonoBehaviour
{
    [SerializeField]
    private Image respawnChangeImage;

    [SerializeField]
    private float _maskRotate;

    [SerializeField]
    private float _maskClosing;

    /// <summary>
    /// Turns _maskClosing into the shader's X position: a closing of 1 becomes 0.5.
    /// </summary>
    private float MASK_CLOSING_TO_POSITION = 0.5f;


    [SerializeField]
    private float _redColorScale = 1f;

    [SerializeField]
    private float _blueColorScale = 1f;

    private int _maskRotateID = -1;
    private int _maskPositionXID = -1;
    private int _redColorScaleID = -1;
    private int _blueColorScaleID = -1;

    void Awake()
    {
        // IDs are looked up once here, so Update needs no string lookups; they stay -1 until Awake
        // has run.
        _maskRotateID = Shader.PropertyToID("_MaskRotateZ");
        _maskPositionXID = Shader.PropertyToID("_MaskPositionX");
        _redColorScaleID = Shader.PropertyToID("_RedColorScale");
        _blueColorScaleID = Shader.PropertyToID("_BlueColorScale");

        // Mergeの画面がFadeオフのせいで、マテリアルが書き換わるとおかしくなる暫定対策のための処理.
        // 背景の処理なのでいつかなくなる可能性あり.
        if (respawnChangeImage != null)
        {
            var org = respawnChangeImage.material;
            if (org != null)
            {
                // From here on this instance writes to its own copy, not to the material it was
                // assigned.
                respawnChangeImage.material = new Material(org);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (respawnChangeImage == null) { return; }

        var material = respawnChangeImage.material;

        if (material == null) { return; }

        // The rotation field is in degrees and is sent in radians: 90 becomes about 1.571.
        material.SetFloat(_maskRotateID, _maskRotate * Mathf.Deg2Rad);
        material.SetFloat(_maskPositionXID, _maskClosing * MASK_CLOSING_TO_POSITION);
        material.SetFloat(_redColorScaleID, _redColorScale);
        material.SetFloat(_blueColorScaleID, _blueColorScale);
    }
}
