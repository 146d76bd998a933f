using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The indicator test scene's set-up, which its scene holds.
/// </summary>
public partial class IndicatorTest
{
	/// <summary> The targets' places around the indicator, bottom to top. </summary>
	private static readonly Vector3[] TARGET_POSITIONS = {
		new Vector3( 100.0f, -100.0f, 0.0f ),
		new Vector3( 100.0f, 0.0f, 0.0f ),
		new Vector3( 100.0f, 100.0f, 0.0f ),
	};

	//---------------------------------------------------------
	/// <summary>
	/// The indicator's rect, and the star images that it points at, right of it, bottom to top
	/// (beside it in the scene, so that they stay put as it turns).
	/// </summary>
	private void Awake()
	{
		gameObject.AddComponent<RectTransform>();
		Transform targets = new GameObject( "Targets", typeof(RectTransform) ).transform;
		_targetObject = new RectTransform[TARGET_POSITIONS.Length];
		for( int i = 0; i < _targetObject.Length; ++i ) {
			RectTransform target = (RectTransform)SceneLayout.child( targets, "Target" + i );
			if( target.GetComponent<Image>() == null ) {
				target.gameObject.AddComponent<Image>();
			}
			target.position = transform.position + TARGET_POSITIONS[i];
			_targetObject[i] = target;
		}
	}
}
