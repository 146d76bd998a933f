using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The movie screen's set-up, which its scene holds: the pause dialog's choices.
/// </summary>
public partial class MoviePlayUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The pause dialog holds resume above skip, resume selected first: resume plays on, skip
	/// leaves the movie as its end would; cancel on either resumes.
	/// </summary>
	private void Start()
	{
		AbstractMoviePlayScene scene = GetComponentInParent<AbstractMoviePlayScene>();
		if( _pauseDialog == null || scene == null ) {
			return;
		}
		Button resume = SceneLayout.button( _pauseDialog.transform, "Resume", scene.resumeMovie );
		Button skip = SceneLayout.button( _pauseDialog.transform, "Skip", scene.moveScene );
		SceneLayout.on( resume.gameObject, EventTriggerType.Cancel, scene.resumeMovie );
		SceneLayout.on( skip.gameObject, EventTriggerType.Cancel, scene.resumeMovie );
		SceneLayout.column( resume, skip );
		_pauseDialog.setSelectObjects( resume.gameObject, skip.gameObject );
	}
}
