using UnityEngine;

/// <summary>
/// The cart a dead player rides around the map's edge (the rule REVENGE_CART). It runs along the
/// four sides that RevengeCartController lays out, loads a bomb every bombReloadTime and throws it
/// into the map; a player hit by it brings the rider back in that player's place
/// (RevengeCartController.onHitFire). At the end of the battle the carts go out.
/// </summary>
public class RevengeCart : AbstractBattleUIBase.IUILink, Bomb.IInvoker
{
	//--------------------------------------------------------------------------------
	// 定義
	//--------------------------------------------------------------------------------
	public enum MOV_CMD
	{
		NONE = 0,
		DIFF,	// スティックの向きに沿って走る
	}

	public enum ACT_CMD
	{
		NONE = 0,
		THROW_BOMB,	// 積んだボムを投げる
	}

	/// <summary>One frame's orders to a cart, from the pad or an NPC.</summary>
	public class Cmd
	{
		public MOV_CMD movCmd = MOV_CMD.NONE;
		/// <summary>The stick vector on the ground plane; its part along the cart's side moves it.</summary>
		public Vector3 movDiff = Vector3.zero;
		public ACT_CMD actCmd = ACT_CMD.NONE;

		public void reset()
		{
			movCmd = MOV_CMD.NONE;
			movDiff = Vector3.zero;
			actCmd = ACT_CMD.NONE;
		}

		/// <summary>Whether it orders anything at all.</summary>
		public bool isExists()
		{
			return movCmd != MOV_CMD.NONE || actCmd != ACT_CMD.NONE;
		}
	}

	/// <summary>What a cart is made of; the character model is lent by ContentManager and given back by destroy.</summary>
	public struct Resources
	{
		public GameObject cart;
		public Player.CharacterModel model;
		public GameObject appearEff;
		/// <summary>The rider's animations while in the cart.</summary>
		public RuntimeAnimatorController animController;
	}

	/// <summary>One player's cart, as the battle scene prepares it.</summary>
	public struct Info
	{
		public CharacterVoiceDataTable.CharacterVoiceData voice;
		public Resources resources;
	}

	/// <summary>Who hears a cart's turns (the NPCs, which drive the carts of the dead COM players).</summary>
	public interface IActionListener
	{
		void onStartRevengeCart(int revengeCartIndex);
		void onEndRevengeCart(int revengeCartIndex);
		/// <summary>The cart has a bomb loaded and can throw.</summary>
		void onReloadBomb(int revengeCartIndex);
	}

	private enum STATE
	{
		HIDE,	// 出ていない
		RUN,	// 走行中
		GO_OUT,	// 退場中
	}

	//--------------------------------------------------------------------------------
	// 定数
	//--------------------------------------------------------------------------------
	/// <summary>Where the name plate goes, above the cart.</summary>
	private static readonly Vector3 UI_POSITION_OFFSET = new Vector3(0f, 2f, 0f);

	//--------------------------------------------------------------------------------
	// 変数
	//--------------------------------------------------------------------------------
	private RevengeCartController _ctrl;
	private BombController _bombCtrl;
	private Player _player;
	private int _index = -1;
	private IActionListener _listener;

	private GameObject _cartGo;
	private Effect _appearEff;
	private Player.CharacterModel _model;
	private Animator _modelAnim;
	private RuntimeAnimatorController _orgAnimController;
	private CharacterVoiceDataTable.CharacterVoiceData _voice;

	private STATE _state = STATE.HIDE;
	private RevengeCartController.ROUTE_TYPE _route = RevengeCartController.ROUTE_TYPE.LEFT;
	// 辺の始点からの距離
	private float _progress;
	private float _timer;
	private Bomb _loadedBomb;
	private Cmd _cmd = new Cmd();

	//--------------------------------------------------------------------------------
	// プロパティ
	//--------------------------------------------------------------------------------
	/// <summary>From start until it ends or has gone out.</summary>
	public bool isActive { get { return _state != STATE.HIDE; } }
	/// <summary>A bomb is loaded and can be thrown.</summary>
	public bool isReloaded { get { return _loadedBomb != null; } }
	/// <summary>The side of the map the cart runs on.</summary>
	public RevengeCartController.ROUTE_TYPE currentRoute { get { return _route; } }
	public Vector3 pos { get { return ( _cartGo != null ) ? _cartGo.transform.position : Vector3.zero; } }
	/// <summary>Bomb.IInvoker: the bombs it throws are its player's.</summary>
	public int playerIndex { get { return _index; } }

	//--------------------------------------------------------------------------------
	// 生成・破棄
	//--------------------------------------------------------------------------------
	public void init(Map map, RevengeCartController ctrl, BombController bombCtrl, Player player, int index, IActionListener listener)
	{
		_ctrl = ctrl;
		_bombCtrl = bombCtrl;
		_player = player;
		_index = index;
		_listener = listener;
	}

	/// <summary>Builds the cart (hidden) under root with the rider in it, at height indexY.</summary>
	public void create(Info info, Transform root, int indexY)
	{
		_voice = info.voice;
		Resources res = info.resources;

		_cartGo = ( res.cart != null ) ? Object.Instantiate(res.cart) : new GameObject("RevengeCart");
		_cartGo.transform.SetParent(root, false);
		_cartGo.transform.position = MapUtility.indexToPos(new IntVector3(0, indexY, 0));

		_model = res.model;
		if (_model != null)
		{
			_model.setContentParent(_cartGo.transform);
			if (_model.model != null)
			{
				_model.model.SetActive(true);
				_modelAnim = _model.model.GetComponentInChildren<Animator>();
			}
			if (_modelAnim != null && res.animController != null)
			{
				_orgAnimController = _modelAnim.runtimeAnimatorController;
				_modelAnim.runtimeAnimatorController = res.animController;
			}
		}

		if (res.appearEff != null)
		{
			GameObject effGo = Object.Instantiate(res.appearEff);
			effGo.transform.SetParent(root, false);
			_appearEff = effGo.GetComponent<Effect>();
			if (_appearEff != null) { _appearEff.stop(); }
		}

		hide();
	}

	/// <summary>Gives the rider back to ContentManager and destroys the cart.</summary>
	public void destroy()
	{
		releaseBomb();
		if (_model != null)
		{
			if (_modelAnim != null && _orgAnimController != null)
			{
				_modelAnim.runtimeAnimatorController = _orgAnimController;
			}
			ContentManager contentMgr = SingletonBaseWithGameObject<ContentManager>.getInstance();
			if (contentMgr != null) { contentMgr.returnCharacterModel(_model); }
			_model = null;
			_modelAnim = null;
			_orgAnimController = null;
		}
		if (_appearEff != null)
		{
			Object.Destroy(_appearEff.gameObject);
			_appearEff = null;
		}
		if (_cartGo != null)
		{
			Object.Destroy(_cartGo);
			_cartGo = null;
		}
		_state = STATE.HIDE;
	}

	/// <summary>Back to not started, for a new round.</summary>
	public void reset()
	{
		_loadedBomb = null;
		hide();
	}

	//--------------------------------------------------------------------------------
	// 走行
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Sends the cart out on the side nearest to where its player died, at that spot, facing into
	/// the map; the first bomb loads after bombReloadTime.
	/// </summary>
	public void start(IntVector3 deadPointIndex)
	{
		if (_cartGo == null || _ctrl == null) { return; }

		chooseStartPoint(deadPointIndex);
		_cartGo.SetActive(true);
		placeCart();

		if (_appearEff != null)
		{
			_appearEff.transform.position = pos;
			_appearEff.play();
		}

		_loadedBomb = null;
		_timer = getReloadTime();
		_cmd.reset();
		_state = STATE.RUN;

		if (_listener != null) { _listener.onStartRevengeCart(_index); }
	}

	/// <summary>Its player is back in the battle: the cart leaves at once.</summary>
	public void end()
	{
		if (!isActive) { return; }
		releaseBomb();
		hide();
		if (_listener != null) { _listener.onEndRevengeCart(_index); }
	}

	/// <summary>The battle is over: the cart drops its bomb and drives off the map for goOutTime.</summary>
	public void goOut()
	{
		if (_state != STATE.RUN) { return; }
		releaseBomb();
		RevengeCartDefData def = getDef();
		_timer = ( def != null ) ? def.goOutTime : 0f;
		_state = STATE.GO_OUT;
	}

	/// <summary>Takes this frame's orders; each part given replaces the one before.</summary>
	public void command(Cmd cmd)
	{
		if (cmd == null) { return; }
		if (cmd.movCmd != MOV_CMD.NONE)
		{
			_cmd.movCmd = cmd.movCmd;
			_cmd.movDiff = cmd.movDiff;
		}
		if (cmd.actCmd != ACT_CMD.NONE)
		{
			_cmd.actCmd = cmd.actCmd;
		}
	}

	public void update()
	{
		float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;
		switch (_state)
		{
		case STATE.RUN:		updateRun(dt);		break;
		case STATE.GO_OUT:	updateGoOut(dt);	break;
		}
		_cmd.reset();
	}

	public void pause()
	{
		if (_model != null) { _model.setAnimSpeed(0f); }
		if (_appearEff != null) { _appearEff.pause(); }
	}

	public void resume()
	{
		if (_model != null) { _model.setAnimSpeed(1f); }
		if (_appearEff != null) { _appearEff.resume(); }
	}

	//--------------------------------------------------------------------------------
	// インタフェース
	//--------------------------------------------------------------------------------
	/// <summary>AbstractBattleUIBase.IUILink: the rider's name plate goes above the running cart.</summary>
	public bool getNameAttachedPosition(out Vector3 uiPos)
	{
		uiPos = pos + UI_POSITION_OFFSET;
		return isActive && _cartGo != null;
	}

	public void onPutBomb(int id, Bomb.OnPutBombCallParam onPutBombCallParam)
	{
	}

	public void onDirectLiftBomb(int id)
	{
	}

	/// <summary>A loaded bomb that vanishes is no longer loaded; the reload starts over.</summary>
	public void onVanishBomb(int id)
	{
		if (_loadedBomb == null || _loadedBomb.id != id) { return; }
		_loadedBomb = null;
		_timer = getReloadTime();
	}

	//--------------------------------------------------------------------------------
	// 内部
	//--------------------------------------------------------------------------------
	private void updateRun(float dt)
	{
		if (_cmd.movCmd == MOV_CMD.DIFF) { move(_cmd.movDiff, dt); }

		if (_loadedBomb == null)
		{
			_timer -= dt;
			if (_timer <= 0f) { reload(); }
		}
		else if (_cmd.actCmd == ACT_CMD.THROW_BOMB)
		{
			throwBomb();
		}
	}

	private void updateGoOut(float dt)
	{
		RevengeCartDefData def = getDef();
		float speed = ( def != null ) ? def.goOutSpeed : 0f;
		// 場外へ (マップの内向きの逆)
		IntVector3 inward = _ctrl.getDir(_route);
		_cartGo.transform.position -= MapUtility.indexToPos(inward) * ( speed * dt );

		_timer -= dt;
		if (_timer > 0f) { return; }
		hide();
		if (_listener != null) { _listener.onEndRevengeCart(_index); }
	}

	/// <summary>
	/// Runs along the side by the stick's part along it. At a corner a stick along the next (or
	/// the previous) side takes the cart onto that side; it never leaves the four sides.
	/// </summary>
	private void move(Vector3 diff, float dt)
	{
		RevengeCartDefData def = getDef();
		float speed = ( def != null ) ? def.moveSpeed : 0f;
		float length = getSideLength(_route);
		float along = Vector3.Dot(diff, getSideUnit(_route));

		if (_progress >= length && along <= 0f)
		{
			RevengeCartController.ROUTE_TYPE next = _ctrl.getNextRoute(_route);
			float nextAlong = Vector3.Dot(diff, getSideUnit(next));
			if (nextAlong > 0f)
			{
				_route = next;
				_progress = 0f;
				along = nextAlong;
				length = getSideLength(_route);
			}
		}
		else if (_progress <= 0f && along >= 0f)
		{
			RevengeCartController.ROUTE_TYPE prev = _ctrl.getPrevRoute(_route);
			float prevAlong = Vector3.Dot(diff, getSideUnit(prev));
			if (prevAlong < 0f)
			{
				_route = prev;
				length = getSideLength(_route);
				_progress = length;
				along = prevAlong;
			}
		}

		_progress = Mathf.Clamp(_progress + along * speed * dt, 0f, length);
		placeCart();
	}

	// 爆弾を積む (空きがなければ次のフレームにもう一度)
	private void reload()
	{
		if (_bombCtrl == null || _cartGo == null) { return; }

		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
		Bomb.ActivateInfo info = new Bomb.ActivateInfo()
		{
			type = Bomb.TYPE.NORMAL,
			dispType = Bomb.TYPE.NORMAL,
			ownerId = _index,
			skillType = ( _player != null ) ? _player.specialSkillType : Player.SKILL_TYPE.NONE,
			idx = MapUtility.posToIndex(pos),
			dir = _ctrl.getDir(_route),
			time = ( bombDef != null ) ? bombDef.putExplosionTime : 0f,
			firepower = ( _player != null && _player.status != null ) ? _player.status.firepower : 1,
		};
		Transform holder = ( _model != null && _model.bombLiftNode != null ) ? _model.bombLiftNode : _cartGo.transform;
		_loadedBomb = _bombCtrl.directLiftBomb(info, this, holder);
		if (_loadedBomb != null && _listener != null) { _listener.onReloadBomb(_index); }
	}

	// 積んだボムをマップの内側へ投げる
	private void throwBomb()
	{
		Bomb bomb = _loadedBomb;
		if (!bomb.throwingByRevengeCart(pos, MapUtility.posToIndex(pos), _ctrl.getDir(_route)))
		{
			return;
		}
		_loadedBomb = null;
		_timer = getReloadTime();

		if (_voice != null)
		{
			string[] labels = _voice.bombThrow;
			if (labels != null && labels.Length > 0)
			{
				SingletonBaseWithGameObject<SoundManager>.getInstance().playRandom(labels);
			}
		}
	}

	// 積んでいたボムは不発で消す
	private void releaseBomb()
	{
		Bomb bomb = _loadedBomb;
		_loadedBomb = null;
		if (bomb != null && bomb.isActive) { bomb.unexploded(true); }
	}

	private void hide()
	{
		_state = STATE.HIDE;
		_cmd.reset();
		if (_cartGo != null) { _cartGo.SetActive(false); }
		if (_appearEff != null) { _appearEff.stop(); }
	}

	// 死んだ場所に一番近い辺の、一番近い点
	private void chooseStartPoint(IntVector3 deadPointIndex)
	{
		Vector3 dead = MapUtility.indexToPos(deadPointIndex);
		float bestDistance = float.MaxValue;
		for (int r = 0; r < (int)RevengeCartController.ROUTE_TYPE.MAX; ++r)
		{
			RevengeCartController.ROUTE_TYPE route = (RevengeCartController.ROUTE_TYPE)r;
			Vector3 start = _ctrl.getRoutePoint(route);
			Vector3 unit = getSideUnit(route);
			Vector3 flat = dead - start;
			flat.y = 0f;
			float progress = Mathf.Clamp(Vector3.Dot(flat, unit), 0f, getSideLength(route));
			float distance = ( flat - unit * progress ).magnitude;
			if (distance < bestDistance)
			{
				bestDistance = distance;
				_route = route;
				_progress = progress;
			}
		}
	}

	private void placeCart()
	{
		if (_cartGo == null) { return; }
		_cartGo.transform.position = _ctrl.getRoutePoint(_route) + getSideUnit(_route) * _progress;
		_cartGo.transform.rotation = _ctrl.getRotation(_route);
	}

	// 辺: ルートの点から次のルートの点まで
	private Vector3 getSideUnit(RevengeCartController.ROUTE_TYPE route)
	{
		Vector3 side = _ctrl.getRoutePoint(_ctrl.getNextRoute(route)) - _ctrl.getRoutePoint(route);
		return ( side.sqrMagnitude > 0f ) ? side.normalized : Vector3.zero;
	}

	private float getSideLength(RevengeCartController.ROUTE_TYPE route)
	{
		return ( _ctrl.getRoutePoint(_ctrl.getNextRoute(route)) - _ctrl.getRoutePoint(route) ).magnitude;
	}

	private float getReloadTime()
	{
		RevengeCartDefData def = getDef();
		return ( def != null ) ? def.bombReloadTime : 0f;
	}

	private static RevengeCartDefData getDef()
	{
		return SingletonBase<DefineManager>.getInstance().revengeCartDef;
	}
}
