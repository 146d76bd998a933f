using UnityEngine;

public class MoviePlayCamera : MonoBehaviour {

	public AbstractMoviePlayScene moviePlayScene;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Forwards the camera's pre-render callback to the linked scene, if one is set.
	/// </summary>
	void OnPreRender() {
		if ( moviePlayScene != null ) {
			moviePlayScene._onPreRender();
		}
	}
}
