/*
 * Draws a rectangular map-editor area as a tinted box, with its color picked from a per-index
 * table. init turns the grid pivot and size into a center position on the ground plane and a box
 * scale. It then tints the child renderer's material and passes the center to the base init.
 * select and unselect only raise or restore the tint's alpha on that same material, so init must
 * run first for selection to change the look.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapEditorArea : AbstractMapEditorObject
{
	//インデックスと対象にする色の対応テーブルです。
	public static readonly List<string> AREA_COLOR_NAMES = new List<string>(13)
		{ "フレッシュグリーン"
		, "レッド"
		, "ブルー"
		, "ホワイト"
		, "オレンジ"
		, "グリーン"
		, "パープル"
		, "ピンク"
		, "イエロー"
		, "ライトブルー"
		, "カーマイン"
		, "ひよこ色"
		, "ブラック"
		};

	/// <summary>
	/// Every entry uses alpha 0.04, the same as AREA_ALPHA, so a new area starts with its
	/// unselected look.
	/// </summary>
	static readonly Color[] AREA_COLOR_TBL =
	{
        new Color(169.0f / 255.0f, 208.0f / 255.0f, 83.0f / 255.0f, 0.04f), //フレッシュグリーン
        new Color(227.0f / 255.0f, 56.0f / 255.0f, 48.0f / 255.0f, 0.04f), //レッド
        new Color(0.0f, 117.0f / 255.0f, 194.0f / 255.0f, 0.04f), //ブルー
        new Color(211.0f / 255.0f, 229.0f / 255.0f, 229.0f / 255.0f, 0.04f), //ホワイト
        new Color(243.0f / 255.0f, 152.0f / 255.0f, 59.0f / 255.0f, 0.04f), //オレンジ
        new Color( 1.0f / 255.0f, 172.0f / 255.0f, 94.0f / 255.0f, 0.04f), //グリーン
        new Color(126.0f / 255.0f, 71.0f / 255.0f, 154.0f / 255.0f, 0.04f), //パープル
        new Color(243.0f / 255.0f, 159.0f / 255.0f, 193.0f / 255.0f, 0.04f), //ピンク
        new Color(255.0f / 255.0f, 228.0f / 255.0f, 63.0f / 255.0f, 0.04f), //イエロー
        new Color(0.0f, 174.0f / 255.0f, 185.0f / 255.0f, 0.04f), //ライトブルー
		new Color(166.0f / 255.0f, 28.0f / 255.0f, 105.0f / 255.0f, 0.04f), //カーマイン
		new Color(249.0f / 255.0f, 238.0f / 255.0f, 132.0f / 255.0f, 0.04f), //ひよこ色
		new Color( 81.0f / 255.0f,  86.0f / 255.0f,  89.0f / 255.0f, 0.04f), //ブラック
	};

	public enum TYPE
	{
		CAMERA_TARGET,//フェイルカメラ外の視点
		ESCORT_TARGET_GOAL,//護衛ミッションのキャラゴール
	};

	//ボックスコライダーのサイズが計算だと微妙にずれているので誤魔化す値
	private static readonly Vector3 BOX_SIZE_MARGIN = new Vector3(0.2f, 8.0f, 0.2f);

	//色変化させるエリアの色を変えるためにマテリアルのプロパティを変更する
	private const string CUBE_MAT_COLOR_PROPERTY = "_TintColor";

	//マップオブジェクトの接続線8本 x 3の24を設定する
	private const int BOX_VERT_COUNT = 24;

	//カメラ視点とする場所の登録上限数
	private const int AREA_CAM_TARGET_MAX = 8;

	//視点エリアを設定する際の色のアルファ値
	private const float AREA_ALPHA = 0.04f;

	//次に塗り替えるエリアを決める場合に加算する色のアルファ値
	private const float SELECTED_AREA_ALPHA = 0.31f;

	//色変化させるエリアの色を変えるためにマテリアルを管理
	private Material _cMat = null;

	//エリアの種類
	private TYPE _type = MapEditorArea.TYPE.CAMERA_TARGET;
	public TYPE type
	{
		get { return _type; }
		set { _type = value; }
	}

	//---- Serialize Fields ----//

	[SerializeField]
	private Material _lineMat = null;//マップオブジェクトの接続線用のマテリアル
	public Material dummyLineMat
	{
		get { return _lineMat; }
	}

	[SerializeField]
	private MeshFilter _mesh = null;//線メッシュ
	public MeshFilter dummyMesh
	{
		get { return _mesh; }
	}

	private IntVector3 _pivot = IntVector3.ZERO;
	public IntVector3 pivot
	{
		get { return _pivot; }
	}
	
	private IntVector3 _size = IntVector3.ZERO;
	public IntVector3 size
	{
		get { return _size; }
	}

	/// <summary>
	/// pivot and size are grid indices; type is only stored here and does not affect placement or
	/// color.
	/// </summary>
	public void init( AbstractMapEditorObject.SelectEvents events, AbstractMapEditorObject.OnRemove onRemove, int index, IntVector3 pivot, IntVector3 size, TYPE type )
	{
		_pivot = pivot;
		_size = size;
		_type = type;

		//親オブジェクトの初期化
		Vector3 localSize = MapUtility.indexToPos( size );
		localSize.y = 0.0f;
		// The x/z center is the pivot position plus half the span, and y is forced to 0 so the box
		// sits on the ground plane.
		Vector3 localPos = MapUtility.indexToPos( pivot ) + ( localSize * 0.5f );
		localPos.y = 0.0f;
		// The scale gets one extra cell's extent plus the margin. For example, if indexToPos
		// scaled each index by s, a size x of 2 would give a scale x of 3s + 0.2 and a scale y of
		// s + 8.
		localSize += MapUtility.indexToPos( IntVector3.ONE ) + BOX_SIZE_MARGIN;

		//スケールを箱自体のサイズにする
		this.transform.localScale = localSize;
		
		//始めのエリアの色
		Color areaCol = Color.white;
		// Any index outside 0 to 12 keeps the white default instead of a table color.
		if( 0 <= index && index < AREA_COLOR_TBL.Length )
		{
			areaCol = AREA_COLOR_TBL[ index ];
		}

		//サイズに反映済み
		Renderer render = GetComponentInChildren<Renderer>();
		if( render != null && render.material != null )
		{
			// Renderer.material gives this renderer its own material instance, so the tint changes
			// here and in select/unselect affect only this area. If no renderer is found, _cMat
			// stays null and the tint is never changed.
			_cMat = render.material;
			_cMat.SetColor( CUBE_MAT_COLOR_PROPERTY, areaCol );
		}
		
		//位置の初期化
		base.init( events, onRemove, index, localPos );
	}

	/**
	 * 選択されているときに呼ばれる関数
	 */
	public override void select()
	{
		base.select();
		if( _cMat != null )
		{
			Color col = _cMat.GetColor( CUBE_MAT_COLOR_PROPERTY );
			// Only alpha is replaced, so the hue picked from the index is kept.
			col.a = SELECTED_AREA_ALPHA;
			_cMat.SetColor( CUBE_MAT_COLOR_PROPERTY, col );
		}
	}

	/**
	 * 選択されていない際に呼ばれる関数
	 */
	public override void unselect()
	{
		base.unselect();
		if( _cMat != null )
		{
			Color col = _cMat.GetColor( CUBE_MAT_COLOR_PROPERTY );
			col.a = AREA_ALPHA;
			_cMat.SetColor( CUBE_MAT_COLOR_PROPERTY, col );
		}
	}

}
