/*
 * Marks a camera viewpoint at one map cell and records up to AREA_COUNT_MAX area indices linked to
 * it. init places the marker, caches its Animator and sets every area slot to -1, the empty
 * marker. getArea, setArea and setAreaToEmpty read and write those slots. Selection is shown by
 * scaling the marker to 1.5 and back to 1.
 */
using UnityEngine;

public class MapEditorCameraTarget : AbstractMapEditorObject
{
	//視点生成箇所ごとにあるエリアの数上限数
	public const int AREA_COUNT_MAX = 5;

	//選択時のスケール
	private static readonly Vector3 SELECTED_SCALE = new Vector3( 1.5f, 1.5f, 1.5f );

	//カメラ視点となるアニメーション
	private Animator _anim = null;
	
	//マップの位置
	private IntVector3 _mapIndex = MapDef.INVALID_INDEX;
	public IntVector3 mapIndex
	{
		get { return _mapIndex; }
	}

	//カメラ視点オブジェクトがカバーしているエリアの数
	private int[] _areas = new int[ AREA_COUNT_MAX ];

	public void init( AbstractMapEditorObject.SelectEvents events, AbstractMapEditorObject.OnRemove onRemove, int index, IntVector3 mapIndex )
	{
		//マルチエリア時にポリゴンを配置しませんが、
		//初期値を用意しておきます。
		Vector3 localPos = MapUtility.indexToPos( mapIndex );
		base.init( events, onRemove, index, localPos );

		this._mapIndex = mapIndex;
		this._anim = this.GetComponent<Animator>();

		//エリアの初期化
		for( int i = 0;i < _areas.Length;i++ )
		{
			// -1 is the value setAreaToEmpty looks for when it searches for a free slot.
			_areas[ i ] = -1;
		}
	}

	/**
	 * カメラIDのアニメーションの状態を戻すための関数
	 * アニメーションの状態だけ先頭に戻す。
	 */
	public void resetAnim()
	{
		if( _anim == null ){ return; }

		//アニメーションを先頭に戻す。
		AnimatorStateInfo stateInfo = _anim.GetCurrentAnimatorStateInfo( 0 );
		// Steps the animator back by the time already spent in the current layer-0 state. For
		// example, normalizedTime 0.5 of a 2-second clip gives Update(-1.0), which rewinds to the
		// start.
		_anim.Update( -stateInfo.normalizedTime * stateInfo.length );
	}

	/**
	 * 登録されているエリアの取得。
	 * 指定外のインデックスが渡された場合は-1を返す
	 */
	public int getArea( int index )
	{
		// This -1 is the same value as an empty slot, so callers cannot tell a bad index from an
		// unused one.
		if( index < 0 || _areas.Length <= index ){ return -1; }
		return _areas[ index ];
	}

	/**
	 * 隣接しているエリアを設定する関数
	 */
	public void setArea( int index, int areaIndex )
	{
		if( index < 0 || _areas.Length <= index ){ return; }
		// The upper bound 13 equals the number of area colors. Negative values, including -1 to
		// clear a slot, are accepted.
		if( 13 <= areaIndex ){ return; }
		_areas[ index ] = areaIndex;
	}

	/**
	 * 登録できる数が無くなったため、現在のエリア設定を見て登録できる空きを探し、
	 * 引数のエリアインデックスに移行する。
	 */
	public void setAreaToEmpty( int areaIndex )
	{
		if( areaIndex == -1 || areaIndex < 0 || 13 <= areaIndex ){ return; }
		// Only the first empty slot is filled. If all five slots are taken, nothing changes, and
		// duplicates of an existing index are not checked.
		for( int i = 0;i < _areas.Length;i++ )
		{
			if( _areas[ i ] != -1 ){ continue; }
			_areas[ i ] = areaIndex;
			break;
		}
	}

	/**
	 * 選択されているときに呼ばれる関数
	 */
	public override void select()
	{
		base.select();
		this.transform.localScale = SELECTED_SCALE;
	}

	/**
	 * 選択されていない際に呼ばれる関数
	 */
	public override void unselect()
	{
		base.unselect();
		this.transform.localScale = Vector3.one;
	}

}
