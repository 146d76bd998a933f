using System.Collections;
using UnityEngine;

/// <summary>
/// The unconverted effect test scene's set-up, which its scene holds.
/// </summary>
public partial class UnconvertedEffectTest
{
	/// <summary> The pack of the effects that the scene holds: the battles' common effects. </summary>
	private const string EFFECT_PACK = "common_battle_pack";

	//---------------------------------------------------------
	/// <summary>
	/// The effect root holds an instance of each effect of the pack; the test starts once they
	/// stand there.
	/// </summary>
	private void Awake()
	{
		enabled = false;
		StartCoroutine( placeEffects() );
	}

	private IEnumerator placeEffects()
	{
		ResourceManager resMgr = ResourceManager.getInstance();
		resMgr.init( Application.streamingAssetsPath + "/InAppAssets/" );
		resMgr.loadManifest( "InAppAssets" );
		while( !resMgr.isLoadedManifest() ) {
			yield return null;
		}
		IHandle pack = resMgr.load( EFFECT_PACK );
		while( !resMgr.isLoaded( pack ) ) {
			yield return null;
		}
		foreach( string name in resMgr.getAllAssetNames( pack ) ) {
			GameObject prefab = resMgr.getAsset<GameObject>( pack, name );
			if( prefab != null && prefab.GetComponent<Effect>() != null ) {
				GameObject effect = Instantiate( prefab );
				effect.name = prefab.name;
				effect.transform.SetParent( _effectRoot.transform, false );
			}
		}
		enabled = true;
	}
}
