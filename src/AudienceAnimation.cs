using UnityEngine;

/// <summary>
/// CourseObjects下の観客のアニメーション処理を行うクラス
/// </summary>
public class AudienceAnimation : MonoBehaviour
{
	/// <summary>
	/// 初回更新時の処理
	/// </summary>
	void Update()
	{
		// Seeks once on the first frame with an animator set; later frames do nothing.
		if (_firstTime == false || _animator == null)	return;

		_animator.setTime(_time, _precedenceOffsetTime);
		_firstTime = false;
	}

	//変数

	//アニメーションコントローラ
	[SerializeField]
	MultipleAnimatorController _animator;

	//どのフレームから再生するか
	[SerializeField]
	double _time;

	//先に再生しておかないといけないアニメーションの長さ
	[SerializeField]
	double _precedenceOffsetTime;

	//一度目の更新か
	bool _firstTime = true;
}
