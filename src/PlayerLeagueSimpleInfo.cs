/*
 * Shows player 0's league summary: league name and icon, player name in a given language, a score
 * gauge, and visibility through an Animator bool.
 */
using UnityEngine;
using UnityEngine.UI;

/**
* プレイヤーのリーグ情報.
*/
public class PlayerLeagueSimpleInfo : MonoBehaviour {

	/** 対象のプレイヤーインデックス. */
	private const	int			PLAYER_INDEX				= 0;

	/** アクティブフラグ用の Animator のハッシュ. */
	private static readonly int ANIMATOR_ACTIVE_FLAG = Animator.StringToHash("IsActive");

	/** Animator. */
	[SerializeField]
	private Animator					_animator = null;

	/** リーグアイコン */
	[SerializeField]
	private Image						_leagueIcon = null;

	/** リーグ名. */
	[SerializeField]
	private LocaleString				_leagueName = null;

	/** プレイヤー名. */
	[SerializeField]
	private uGUITextCustom				_playerName = null;

	/** スコアゲージ. */
	[SerializeField]
	private Image						_scoreGauge = null;

	/**
	** アクティブ状態を設定する.
	*/
	public void setActive(
		bool	isActive	// アクティブならtrue
	) {

		if (_animator == null) {
			return;
		}

		// The Animator bool is written only when it differs from the requested value.
		bool	isShow = _animator.GetBool(ANIMATOR_ACTIVE_FLAG);
		if (isShow != isActive) {
			_animator.SetBool(ANIMATOR_ACTIVE_FLAG, isActive);
		}
	}

	/**
	** リーグ情報を設定する.
	*/
	public void setLeagueInfo(
		string		leagueName,				// リーグ名.
		Sprite		leagueImage				// リーグアイコン
	) {
		if (_leagueName != null) {
			_leagueName.setStringDirectly(leagueName);
		}

		if (_leagueIcon != null) {
			// A null sprite hides the icon instead of showing an empty image.
			if (leagueImage == null) {
				_leagueIcon.enabled = false;
			} else {
				_leagueIcon.enabled = true;
				_leagueIcon.sprite = leagueImage;
			}
		}
	}

	/**
	** プレイヤー名情報を設定する.
	*/
	public void setPlayerName(
		string					playerName,		// プレイヤー名.
		LocaleManager.LANGUAGE	language		// 設定する言語.
	) {
		// 言語設定.
		string		langCode = LocaleManager.toLanguageCode(language);
		// Always writes to slot 0 of the name text, using the language code from the enum.
		UIUtility.setLocaleName(_playerName, PLAYER_INDEX, playerName, langCode, LocaleManager.getInstance());
	}

	/**
	** スコアゲージを設定する.
	*/
	public void setScoreGauge(
		uint	leagueTargetScore,		// リーグターゲットスコア
		uint	currentScore			// 現在のスコア
	) {
		if (_scoreGauge == null) {
			return;
		}

		// A target of 0 gives a full gauge rather than dividing by zero. Example: current 300
		// against target 1200 gives 0.25. Image clamps fillAmount to 0..1, so scores above the
		// target show a full gauge.
		float		fillAmount = 1.0f;
		if (leagueTargetScore != 0) {
			fillAmount = (float)currentScore / (float)leagueTargetScore;
		}

		_scoreGauge.fillAmount = fillAmount;
	}
}
