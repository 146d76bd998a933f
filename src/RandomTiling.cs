/*
 * Each frame, sets a random tiling for one texture of a renderer's material, with an offset that
 * keeps the texture centred.
 */
using UnityEngine;

public class RandomTiling : MonoBehaviour
{
	private Material	_targetMat;

	[SerializeField]
	private Renderer			_targetRenderer;
	[SerializeField]
	private int					_targetMatIndex = 0;
	[SerializeField]
	private string				_texProperty	= string.Empty;
	[SerializeField]
	private Vector2				_tilingMin		= Vector2.zero;
	[SerializeField]
	private Vector2				_tilingMax		= Vector2.zero;



    // Use this for initialization
    void Start()
    {
		if (_targetRenderer == null ||
			_targetRenderer.materials == null ||
			_targetMatIndex < 0 ||
			_targetRenderer.materials.Length <= _targetMatIndex) { return; }
		
		// Renderer.materials returns per-renderer copies, so the changes below do not touch the
		// shared material asset.
		_targetMat = _targetRenderer.materials[_targetMatIndex];
    }

    // Update is called once per frame
    void Update()
    {
        // An empty property name turns the effect off without error.
        if (_targetMat == null || _texProperty.Length <= 0) { return; }

		Vector2 scale = new Vector2()
		{
			x = UnityEngine.Random.Range(_tilingMin.x, _tilingMax.x),
			y = UnityEngine.Random.Range(_tilingMin.y, _tilingMax.y),
		};

		// An offset of 0.5 - scale/2 keeps UV 0.5 in place. For example, scale 2 gives offset
		// -0.5, and 0.5*2 - 0.5 = 0.5.
		Vector2 offset = new Vector2()
		{
			x = -scale.x * 0.5f + 0.5f,
			y = -scale.y * 0.5f + 0.5f,
		};

		_targetMat.SetTextureOffset(_texProperty, offset);
		_targetMat.SetTextureScale(_texProperty, scale);
    }
}
