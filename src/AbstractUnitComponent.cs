/*
 * Base class for unit components: it exposes a serialized Animator and animation-event receiver as
 * read-only properties, and declares two serializable structs pairing a key with effects or with
 * an effect prefab, parent and creation count.
 */
using UnityEngine;


/// <summary>
/// ユニット用系コンポーネント基底クラス
/// </summary>
public abstract class AbstractUnitComponent : MonoBehaviour
{
	[System.Serializable]
	public struct EffectInfo
	{
		public string key;
		public Effect[] effects;
	}

	[System.Serializable]
	public struct EffectPrefabInfo
	{
		public string key;
		public Transform parent;
		public Effect prefab;
		public int createNum;
	}

	[SerializeField]
	private Animator _anim;

	[SerializeField]
	private AnimEventReceiver _animEventReciever;

	/// <summary>
	/// アニメーションコンポーネント
	/// </summary>
	public Animator anim
	{
		get { return _anim; }
	}
	/// <summary>
	/// アニメーションイベントレシーバ
	/// </summary>
	public AnimEventReceiver animEventReciever
	{
		get { return _animEventReciever; }
	}
}
