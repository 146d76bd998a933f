/*
 * Shows the network quality icon that matches a quality level, or turns all five icons on or off
 * together. setActiveByQuality activates only the icon whose level matches and deactivates the
 * others.
 */
using UnityEngine;

/**
** ネットワークの品質アイコンコントローラー.
*/
public class NetQualityIcons : MonoBehaviour {

	/**
	** 通信ステータスのキャラクターフェイスアイコン.
	*/
	[SerializeField]
	private GameObject	best = null;

	/**
	** 通信ステータスのキャラクターフェイスアイコン.
	*/
	[SerializeField]
	private GameObject	good = null;

	/**
	** 通信ステータスのキャラクターフェイスアイコン.
	*/
	[SerializeField]
	private GameObject	ng = null;

	/**
	** 通信ステータスのキャラクターフェイスアイコン.
	*/
	[SerializeField]
	private GameObject	bad = null;

	/**
	** 通信ステータスのキャラクターフェイスアイコン.
	*/
	[SerializeField]
	private GameObject	none = null;

	/**
	** アクティブな状態を設定する.
	*/
	public void setActive(
		bool	isActive
	) {
		setActiveInternal(best,		isActive);
		setActiveInternal(good,		isActive);
		setActiveInternal(ng,		isActive);
		setActiveInternal(bad,		isActive);
		setActiveInternal(none,		isActive);
	}

	/**
	** 品質に応じてアクティブ状態を設定する.
	*/
	public void setActiveByQuality(
		NetworkManager.QUALITY	quality	// 品質.
	) {
		// Each icon is compared with one level, so a value matching none of the five hides every
		// icon.
		setActiveInternal(best,		(quality == NetworkManager.QUALITY.BEST));
		setActiveInternal(good,		(quality == NetworkManager.QUALITY.GOOD));
		setActiveInternal(ng,		(quality == NetworkManager.QUALITY.NG));
		setActiveInternal(bad,		(quality == NetworkManager.QUALITY.BAD));
		setActiveInternal(none,		(quality == NetworkManager.QUALITY.NONE));
	}

	/**
	** アクティブ状態を設定する.
	*/
	private void setActiveInternal(
								GameObject	go,				// 対象のゲームオブジェクト
								bool		isActive		// アクティブ状態にするかどうか.
	) {
		// Missing icons are skipped, and SetActive is called only when the state actually changes.
		if (go == null || go.activeSelf == isActive) {
			return;
		}

		go.SetActive(isActive);
	}
}
