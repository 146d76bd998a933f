using UnityEngine;

public partial class Player
{
	/// <summary>
	/// The state of one character's model that ContentManager lends out (Player.ModelAndEffects.cs
	/// has its building, shading and animation work): which character it is, the model object and the
	/// nodes and components found on it, the renderers and their saved materials.
	/// </summary>
	public partial class CharacterModel
	{
		//--------------------------------------------------
		// 変数
		//--------------------------------------------------
		private CharacterDataManager.CharacterID _characterId = CharacterDataManager.CharacterID.INVALID_ID;

		private GameObject _model = null;
		private Transform _topKnotRoot = null;
		private Transform _bombLiftNode = null;
		private GameObject _orgTopKnot = null;
		private GameObject _orgTopRod = null;
		private Animator _anim = null;
		private AnimEventReceiver _animEvtRcvr = null;
		private AbstractUnitComponent.EffectInfo[] _effects = null;

		private Renderer[] _renderers = null;
		private Material[][] _defaultMaterials = null;
		private string[] _useShaderNames = null;

		// setVisibleByScale: shown until hidden, and the scale to put back
		private bool _isVisibleByScale = true;
		private Vector3 _scaleWhenVisible = Vector3.one;

		//--------------------------------------------------
		// プロパティ
		//--------------------------------------------------
		/// <summary>The character this model is of; ContentManager keys its pool by it.</summary>
		public CharacterDataManager.CharacterID characterId { get { return _characterId; } }
		/// <summary>The model object, null before create and after destroyContent.</summary>
		public GameObject model { get { return _model; } }
		/// <summary>The node the top knot clones are put under.</summary>
		public Transform topKnotRoot { get { return _topKnotRoot; } }
		/// <summary>The node a lifted bomb is held at.</summary>
		public Transform bombLiftNode { get { return _bombLiftNode; } }
		public AnimEventReceiver animEvtRcvr { get { return _animEvtRcvr; } }
		/// <summary>The effects set on the model's prefab, copied per model.</summary>
		public AbstractUnitComponent.EffectInfo[] presetEffects { get { return _effects; } }
		/// <summary>The shader name of each saved material, in renderer order.</summary>
		public string[] useShaderNames { get { return _useShaderNames; } }
		/// <summary>False while setVisibleByScale hides the model.</summary>
		public bool isScaleVisible { get { return _isVisibleByScale; } }

		//--------------------------------------------------
		// メソッド
		//--------------------------------------------------
		public CharacterModel( CharacterDataManager.CharacterID characterId )
		{
			_characterId = characterId;
		}

		/// <summary>Puts clip in the override controller's slot for the named original clip; a null clip leaves the slot.</summary>
		private void setAnimClip( AnimatorOverrideController animCtrl, string clipName, AnimationClip clip )
		{
			if( animCtrl == null || clip == null ) { return; }
			animCtrl[ clipName ] = clip;
		}
	}
}
