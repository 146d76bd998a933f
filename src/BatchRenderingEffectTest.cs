/*
 * Drives a BatchRenderingEffectController over a fixed pool of effect handles. Start creates
 * _count handles up front. A left click raycasts from the main camera and plays the first idle
 * handle at the hit point. Update advances the controller every frame, and OnGUI shows how many
 * handles are playing. OnDestroy removes every handle before destroying the controller.
 */
using UnityEngine;

public partial class BatchRenderingEffectTest : MonoBehaviour {

	//------------------------------------------------------------
	/// 変数
	/// エディタにて設定
	//------------------------------------------------------------
	
	//エフェクトを描画するカメラ配列
	[SerializeField] private Camera[] _cameras = null;
	
	//エフェクトの各パラメータが入っているオブジェクト
	[SerializeField] private Effect _effect = null;
	
	//描画するエフェクトの最大数
	[SerializeField] private int _count = 1000;

	//エフェクトを制御するクラス
	private BatchRenderingEffectController _effCtrl = null;

	//エフェクトのハンドル配列
	private IHandle[] _effHdls = null;

	//------------------------------------------------------------
	/// Monobehaviourのメソッド
	//------------------------------------------------------------

	void Start () {
		// Without an Effect the controller is never created, so Update, OnGUI and emit all return
		// early.
		if (_effect == null)
		{
			return;
		}

		//エフェクトを制御するクラスを作成
		_effCtrl = new BatchRenderingEffectController();
		//初期化
		//エフェクトのパラメータをもつオブジェクトをパラメータにするのだが、
		//初期化するタイミングによっては、正常に初期化されないので、気をつけてください
		//未初期化の場合は、new Material(null)でエラーが出ます
		_effCtrl.init(_effect, _count, _cameras, transform);

		//エフェクトのハンドルを保持しておく配列
		//ハンドルを使用してエフェクトを操作することになります
		_effHdls = new IHandle[_count];

		//生成
		//_countの数分エフェクトを生成しています
		//handleについて:
		//エフェクトの制御はハンドルを使って行います
		//このスクリプトでは、Start()で生成するときのみしか作業しないので、保持しておいていますが、
		//必要のない場合は、作業メモリが削減できます
		for (int i = 0; i < _count; i++)
		{
			// Handles are made once here and reused; emit plays existing handles rather than
			// creating new ones.
			_effHdls[i] = _effCtrl.create();
		}
	}

	void OnDestroy () {
		//破棄
		//独自のハンドルを使用しているので、
		//エフェクトを使い終わったら、_effCtrl.remove(_effHdls[i])を呼んでください
		//Destroyは使用できません
		if (_effCtrl != null && _effHdls != null)
		{
			for (int i = 0; i < _effHdls.Length; i++)
			{
				_effCtrl.remove(_effHdls[i]);
				_effHdls[i] = null;
			}
			_effHdls = null;

			//BatchRenderingEffectControllerの破棄
			//このメソッド実行前に各エフェクトを破棄して参照を切らないと
			//Unity5よくある、前のシーンに大量のオブジェクトが残り続けるのに陥ります
			_effCtrl.destroy();
		}
	}
	
	void Update () {
		if (_effCtrl == null)
		{
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			//マウス座標から、ピッキング(３D空間上テスト)
			//なんちゃってピッキングです。
			//某2D格闘ゲーム風に、左クリック押すとエフェクトが出ます
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			// A click that hits no collider plays nothing.
			if (Physics.Raycast(ray, out hit))
			{
				//適当にエフェクト再生
				emit(hit.point);
			}
		}

		//エディタからのパラメータ変更を反映させる方法がないので、毎フレームで再描画してください
		//エフェクトパラメータを更新
		//このメソッドは、毎フレームごとに実行してください
		//エフェクトパラメータを更新して、描画用パラメータをマージ
		//マージした結果は、BatchRenderingEffectController側に保持されます
		_effCtrl.update(Time.deltaTime);
	}

	void OnGUI () {
		if (_effCtrl != null && _effHdls != null)
		{
			//何個動いているのかGUIで表示しているだけ
			int count = 0;
			foreach (var handle in _effHdls)
			{
				// Counts playing handles on each GUI pass; with _count 1000 and three effects
				// running, the label reads "Particles : 3 / 1000".
				if (!_effCtrl.isPlaying(handle))
				{
					continue;
				}
				++count;
			}
			GUILayout.Label("Particles : " + count + " / " + _effHdls.Length);
		}
	}

	//------------------------------------------------------------
	/// メソッド
	//------------------------------------------------------------

	//エフェクト再生
	private void emit (Vector3 pos)
	{
		if (_effCtrl == null || _effHdls == null)
		{
			return;
		}

		//再生しているものは、今は処理しないことにする
		foreach (var handle in _effHdls)
		{
			// Takes the first handle that is not playing. If every handle is busy, the click is
			// dropped rather than restarting one.
			if (_effCtrl.isPlaying(handle))
			{
				continue;
			}

			//停止しているものを見つけました
			//このエフェクトの生成は、ワールド座標0が起点となり、エフェクトの出現場所となります
			_effCtrl.play(handle, pos);
			break;
		}
	}
}
