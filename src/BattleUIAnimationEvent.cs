using UnityEngine;

/// <summary>
/// バトルシーンのUIアニメーション用イベント
/// </summary>
public class BattleUIAnimationEvent : MonoBehaviour
{
	/// <summary>
	/// クリア音の再生
	/// </summary>
	public void playClearSE()
	{
		UIUtility.playUISE("SE_sys_telop_00");
	}

	/// <summary>
	/// ReadyのSF音の再生
	/// </summary>
	public void playReadySe()
	{
		UIUtility.playUISE("SE_sys_telop_01");
	}

	/// <summary>
	/// GO!のSE音の再生
	/// </summary>
	public void playGoSE()
	{
		UIUtility.playUISE("SE_sys_telop_02");
	}

	/// <summary>
	/// テロップスライドのSE音の再生
	/// </summary>
	public void playSlideSE()
	{
		UIUtility.playUISE("SE_sys_telop_03");
	}

	/// <summary>
	/// 失敗時のテロップ画面再生のSE音再生
	/// </summary>
	public void playFailSE()
	{
		UIUtility.playUISE("SE_sys_telop_04");
	}

	/// <summary>
	/// 星到着時の拡大後縮小のタイミングで再生
	/// </summary>
	public void playStarSE()
	{
		UIUtility.playUISE("SE_sys_cmn_26");
	}

	/// <summary>
	/// 画面切り替え時のSEを再生
	/// </summary>
	public void playDialogPopSE()
	{
		UIUtility.playUISE("SE_sys_cmn_10");
	}

	/// <summary>
	/// 試合終了に伴うカウントダウンのSE再生
	/// </summary>
	public void playCountDownSE()
	{
		UIUtility.playUISE("SE_btl_count_01");
	}

	/// <summary>
	/// 試合終了に伴うカウントダウンのSE再生(0)
	/// </summary>
	public void playCountDownZeroSE()
	{
		UIUtility.playUISE("SE_btl_count_02");
	}
}
