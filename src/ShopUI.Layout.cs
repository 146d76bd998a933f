using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The shop screen's set-up, which its scene holds: the tabs, the product icons' buttons, the
/// purchase dialogs' buttons and the opening's event that turns UI input on.
/// </summary>
public partial class ShopUI
{
	// Whether the opening has turned UI input on.
	private bool _isUIInputOn = false;

	//---------------------------------------------------------
	/// <summary>
	/// Each product icon asks to buy its product when submitted (the scene moves the cursor among
	/// them itself); cancel on an icon or on the sold-out view leaves the shop. The purchase
	/// dialog's yes buys, its no (or cancel) closes it and gives the icons back; the finished
	/// dialog's OK (or cancel) closes it.
	/// </summary>
	private void Awake()
	{
		setupTabDatas();
		foreach( ProductIconData icon in _productIcons ) {
			if( icon.productIcon == null ) {
				continue;
			}
			Button b = SceneLayout.button( icon.productIcon.gameObject, onPressProductIcon );
			b.navigation = new Navigation { mode = Navigation.Mode.None };
			SceneLayout.on( b.gameObject, EventTriggerType.Cancel, () => _scene.exitScene() );
		}
		if( _soldOutView != null ) {
			SceneLayout.on( _soldOutView, EventTriggerType.Cancel, () => _scene.exitScene() );
		}
		if( _purchaseDialog != null ) {
			SceneLayout.yesNo( _purchaseDialog, onPressBuy, cancelPurchase );
		}
		if( _purchaseFinishedDialog != null ) {
			Button ok = SceneLayout.button( _purchaseFinishedDialog.transform, "OK", onFinishedPurchase );
			SceneLayout.on( ok.gameObject, EventTriggerType.Cancel, onFinishedPurchase );
			_purchaseFinishedDialog.setSelectObjects( ok.gameObject );
		}
	}

	/// <summary>
	/// One tab a product type, in the order of the types (the index that the products are shown
	/// by): its panel, and its caption's key.
	/// </summary>
	private void setupTabDatas()
	{
		string[] names = System.Enum.GetNames( typeof( ProductTypedef.TYPE ) );
		_tabDatas = new TabData[names.Length];
		for( int i = 0; i < names.Length; ++i ) {
			_tabDatas[i].tabPanel = SceneLayout.child( transform, "Tab" + names[i] ).gameObject;
			_tabDatas[i].captionLocaleKey = "SHOP_CAPTION_" + names[i];
		}
	}

	/// <summary>
	/// The purchase dialog's no: closes it, and the icons take the cursor again.
	/// </summary>
	private void cancelPurchase()
	{
		closeDialog( _purchaseDialog );
		_scene.setOperable( true );
		refleshSelectingIcon();
	}

	/// <summary>
	/// The screen's opening animation ends with the event that turns UI input on (at once with
	/// a blank animator), once the shop is operable and faded in.
	/// </summary>
	private void LateUpdate()
	{
		if( _isUIInputOn || _scene == null || !_scene.getOperable() || SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade ) {
			return;
		}
		_isUIInputOn = true;
		_scene.enableUIInput();
	}
}
