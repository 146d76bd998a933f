/*
 * Story movie scene: when a clip ends it either reloads MoviePlayScene for the next file of the
 * same movie data or asks the story flow for the next scene. The next index is written into the
 * shared movie parameters, so the reloaded scene's getMovieParam picks it up.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// ストーリーのムービー再生クラス
/// </summary>
public class MoviePlayScene : AbstractMoviePlayScene
{
	/// <summary>
	/// 画面遷移
	/// </summary>
	public override void moveScene()
	{
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);

		GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		var sm  = SingletonBase<StoryManager>.getInstance();
		var mm  = SingletonBase<MapDataManager>.getInstance();
		var cm  = SingletonBase<CharacterDataManager>.getInstance();
		var svm = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		var sd  = svm.storyData;

		// 複数ラベルのムービーかチェック
		_movieIndex++;

		// 複数ムービーをチェックして、シーンの決定
		string sceneName = string.Empty;
		if( _movieData != null && _movieData.movieFiles.isValidIndex( _movieIndex ) ) {
			this.setMovieIndex( _movieIndex );
			sceneName = SceneNames.MoviePlayScene();
		}
		else
		{
			sceneName = StoryUtility.initToNext(gsm, sm, mm, cm, false);

			// マップに到達
			if (string.IsNullOrEmpty(sceneName)) sceneName = "WorldMap";
		}

		if (isInvited)
		{
			sceneName = "Title";
		}

		// The current story flow id is saved on every path, including an invited return to
		// "Title".
		sd.setStoryFlowId(sm.worldId, sm.storyFlowId);

		_nextSceneName = sceneName;

		gsm.moveScene( sceneName, SceneTransition.TransitionType.FADE);
		
		_fsm.setState( STATE.MOVE_SCENE );
	}

	/// <summary>
	/// Parma取得
	/// </summary>
	protected override MoveSceneParam.MovieParam getMovieParam()
	{
		GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		return gsm.param.movieParam;
	}

	/// <summary>
	/// Movie再生インデックスをセットする
	/// </summary>
	/// <param name="index">複数動画のインデックス</param>
	private void setMovieIndex( int index )
	{
		GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// The reloaded scene reads this index in entryInit.
		gsm.param.movieParam.setIndex( index );
	}
}
