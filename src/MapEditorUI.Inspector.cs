using UnityEngine.UI;

public partial class MapEditorUI
{
	private partial class Inspector
	{
		//--------------------------------------------------
		// メニュー取得
		//--------------------------------------------------
		/// <summary>
		/// The menu of the given type as T, found through the table that init builds; null before
		/// init, for a type with no menu, or when the menu is not a T.
		/// </summary>
		public T getMenu<T>( MENU_TYPE menuType ) where T : Selectable {
			if( _menus == null ) { return null; }
			if( !_indexTbl.ContainsKey( (int)menuType ) ) { return null; }
			int index = (int)_indexTbl[ (int)menuType ];
			if( !_menus.isValidIndex( index ) ) { return null; }
			return _menus[ index ].menu as T;
		}
	}
}
