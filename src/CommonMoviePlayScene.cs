/*
 * Leaves the shared movie scene for the return scene stored in the common movie parameters, or for
 * "Title" when none is set or isInvited is set. The parameters are reset after the scene change is
 * requested, once the name has been read.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 共通ムービーシーン
/// </summary>
public class CommonMoviePlayScene : AbstractMoviePlayScene
{
	/// <summary>
	/// 画面遷移
	/// </summary>
	public override void moveScene()
	{
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);

		GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		_nextSceneName = gsm.param.commonMoviePlaySceneParam.returnSceneName;
		if (string.IsNullOrEmpty(_nextSceneName))
		{
			_nextSceneName = "Title";
		}

		if (isInvited)
		{
			_nextSceneName = "Title";
		}

		gsm.moveScene( _nextSceneName, SceneTransition.TransitionType.FADE );
		_fsm.setState( STATE.MOVE_SCENE );
		gsm.param.commonMoviePlaySceneParam.reset();
	}

	/// <summary>
	/// パラメータ取得
	/// </summary>
	protected override MoveSceneParam.MovieParam getMovieParam()
	{
		GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		return gsm.param.commonMoviePlaySceneParam.movieParam;
	}
}
