/*
 * Builds and tracks a fixed number of toggle buttons under one ToggleGroup. init sets the capacity
 * and must run before addPallet. addPallet instantiates the prefab, wires its toggle, image and
 * label from a PalletInfo, and stores it in the next slot. removeAll destroys every button and
 * restarts filling from slot 0. destroy also drops the references, after which addPallet does
 * nothing until init runs again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapEditorPallet
{
	/// <summary>
	/// isOn is true when the toggle turns on and false when it turns off, so one click in a group
	/// can fire for two buttons.
	/// </summary>
	public delegate void OnClick( bool isOn, int palletId );
	public struct PalletInfo
	{
		public OnClick onClick;
		public string name;
		public int palletId;
		public Texture texture;
		public Rect uvRect;
	}
	//---- Fields ----//

	private GameObject _palletPrefab = null;
	private ToggleGroup _palletToggleGroup = null;
	private PalletData[] _pallets = null;//生成したプレハブを管理するためのデータ

	private int _palletCount = 0;
	
	public void init( int palletCount, ToggleGroup palletToggleGroup, GameObject palletPrefab )
	{
		//カレントだけは変えたいグループ
		_palletToggleGroup = palletToggleGroup;

		//ボタン生成用のプレハブ
		_palletPrefab = palletPrefab;
		
		//ボタン管理用
		_pallets = new PalletData[ palletCount ];
		for( int i = 0;i < palletCount;i++ )
		{
			_pallets[ i ].isActive = false;
			_pallets[ i ].obj = null;
		}
	}

	public void addPallet( PalletInfo palletInfo )
	{
		if( _palletToggleGroup == null ){ return; }
		if( _palletPrefab == null ){ return; }
		if( _pallets == null ){ return; }

		// Once every slot is filled, further calls are ignored without any signal.
		if( _palletCount >= _pallets.Length ){ return; }

		int palletId = palletInfo.palletId;

		GameObject obj = GameObject.Instantiate( _palletPrefab );
		if( obj == null )
		{
			return;
		}

		//親を作成したパレットグループに指定して登録
		obj.transform.SetParent( _palletToggleGroup.transform );

		Toggle toggle = obj.GetComponent<Toggle>();
		if( toggle != null )
		{
			toggle.group = _palletToggleGroup;//グループを指定する
			// The lambda keeps its own copy of palletInfo and palletId, and onClick is checked for
			// null at click time rather than when the button is added.
			toggle.onValueChanged.AddListener( ( bool value ) =>
				{
					if( palletInfo.onClick == null ){ return; }
					palletInfo.onClick( value, palletId );
				}
			);
		}

		//画像を設定
		RawImage image = obj.GetComponent<RawImage>();
		if( image != null )
		{
			image.texture = palletInfo.texture;
			image.uvRect = palletInfo.uvRect;
		}

		//テキストを設定
		Text text = obj.GetComponentInChildren<Text>();
		if( text != null )
		{
			text.text = palletInfo.name;
		}

		//管理リストに登録
		_pallets[ _palletCount ].isActive = true;
		_pallets[ _palletCount ].obj = obj;
		++_palletCount;
	}

	public void removeAll()
	{
		if( _pallets == null ){ return; }
		for( int i = 0;i < _pallets.Length;i++ )
		{
			_pallets[ i ].isActive = false;
			GameObject.Destroy( _pallets[ i ].obj );
			_pallets[ i ].obj = null;
		}
		// Resetting the count makes the next addPallet reuse slot 0.
		_palletCount = 0;
	}

	public void destroy()
	{
		removeAll();
		this._palletPrefab = null;
		this._palletToggleGroup = null;
		this._pallets = null;
	}

	//---- Inner Structs ----//

	private struct PalletData
	{
		public bool isActive;
		public GameObject obj;
	}

}
