//-----------------------------------------------------------------------------------
// 結合条件.
//-----------------------------------------------------------------------------------
/// <summary>
/// 判定条件データ基底抽象クラス.
/// </summary>
public abstract class AbstractEnemyConditionData : UnityEngine.ScriptableObject
{
	/// <summary>
	/// インスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public abstract IEnemyCondition createCondition();
}

/// <summary>
/// 結合条件 AND.
/// </summary>
public class EnemyConditionAndData : AbstractEnemyConditionData
{
	/// <summary>
	/// 結合する条件データ配列.
	/// </summary>
	[UnityEngine.SerializeField]
	private AbstractEnemyConditionData[] _conditionDatas = null;

	/// <summary>
	/// 判定条件AND のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		// With no sub-conditions, null is returned rather than an AND of nothing, leaving it to
		// the caller to handle a missing condition.
		if (_conditionDatas == null)
		{
			return null;
		}

		if (_conditionDatas.Length <= 0)
		{
			return null;
		}
		
		int count = _conditionDatas.Length;
		IEnemyCondition[] conditions = new IEnemyCondition[count];

		for (int i = 0; i < count; ++i)
		{
			AbstractEnemyConditionData conditionData = _conditionDatas[i];

			// A null slot is left null in the array, so EnemyConditionAnd receives arrays that may
			// contain nulls at the positions of empty entries.
			if (conditionData == null)
			{
				continue;
			}

			// A sub-condition may itself return null, for example an empty nested AND or OR, and
			// that null is passed on as well.
			conditions[i] = conditionData.createCondition();
		}

		return new EnemyConditionAnd(conditions);
	}
}

/// <summary>
/// 結合条件 OR.
/// </summary>
public class EnemyConditionOrData : AbstractEnemyConditionData
{
	/// <summary>
	/// 結合する条件データ配列.
	/// </summary>
	[UnityEngine.SerializeField]
	private AbstractEnemyConditionData[] _conditionDatas = null;

	/// <summary>
	/// 判定条件OR のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		// As with AND, an empty or null list produces null, not an OR of nothing.
		if (_conditionDatas == null)
		{
			return null;
		}

		if (_conditionDatas.Length <= 0)
		{
			return null;
		}
		
		int count = _conditionDatas.Length;
		IEnemyCondition[] conditions = new IEnemyCondition[count];

		for (int i = 0; i < count; ++i)
		{
			AbstractEnemyConditionData conditionData = _conditionDatas[i];

			// Null slots stay null and keep their positions in the array passed to
			// EnemyConditionOr.
			if (conditionData == null)
			{
				continue;
			}

			conditions[i] = conditionData.createCondition();
		}

		return new EnemyConditionOr(conditions);
	}
}

//-----------------------------------------------------------------------------------
// 個別の結合条件.
//-----------------------------------------------------------------------------------
/// <summary>
/// アニメーション終了条件.
/// </summary>
public class EnemyConditionAnimEndData : AbstractEnemyConditionData
{
	/// <summary>
	/// アニメーション名.
	/// </summary>
	[UnityEngine.SerializeField]
	private string _animName = string.Empty;

	/// <summary>
	/// 判定条件アニメーション終了 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionAnimEnd(_animName);
	}
}

/// <summary>
/// 周辺の中心に近いor離れている条件.
/// </summary>
public class EnemyConditionAroundCenterData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定タイプ.
	/// </summary>
	[UnityEngine.SerializeField]
	private EnemyConditionAroundCenter.VAL_TYPE _valType;

	/// <summary>
	/// 閾値.
	/// </summary>
	[UnityEngine.SerializeField]
	private float _threshold = 0f;

	/// <summary>
	/// 判定条件周辺の中心に近いor離れている のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionAroundCenter(_valType, _threshold);
	}
}

/// <summary>
/// 委譲要求条件.
/// </summary>
public class EnemyConditionChangeEntrustRequestData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定条件委譲要求 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionChangeEntrustRequest();
	}
}

/// <summary>
/// 爆弾存在条件.
/// </summary>
public class EnemyConditionExistBombData : AbstractEnemyConditionData
{
	/// <summary>
	/// 検索データ.
	/// </summary>
	[UnityEngine.SerializeField]
	private AbstractEnemyConditionExistBombSubProcessData _searchData = null;

	/// <summary>
	/// 判定条件爆弾存在 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		// With no search data, EnemyConditionExistBomb is built with a null search.
		return new EnemyConditionExistBomb(getSearch());
	}

	/// <summary>
	/// 検索に使用するサーチのインスタンスを取得.
	/// </summary>
	/// <returns>検索に使用するサーチのインスタンス.</returns>
	private EnemyConditionExistBomb.ISearch getSearch()
	{
		if (_searchData == null)
		{
			return null;
		}
		
		return _searchData.getSearch();
	}
}

/// <summary>
/// 地面が存在の条件.
/// </summary>
public class EnemyConditionExistGroundData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定条件地面存在 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionExistGround();
	}
}

/// <summary>
/// プレイヤー存在条件.
/// </summary>
public class EnemyConditionExistPlayerData : AbstractEnemyConditionData
{
	/// <summary>
	/// 検索データ.
	/// </summary>
	[UnityEngine.SerializeField]
	private AbstractEnemyConditionExistPlayerSubProcessData _searchData = null;

	/// <summary>
	/// 判定条件プレイヤー存在 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		// With no search data, EnemyConditionExistPlayer is built with a null search.
		return new EnemyConditionExistPlayer(getSearch());
	}

	/// <summary>
	/// 検索に使用するサーチのインスタンスを取得.
	/// </summary>
	/// <returns>検索に使用するサーチのインスタンス.</returns>
	private EnemyConditionExistPlayer.ISearch getSearch()
	{
		if (_searchData == null)
		{
			return null;
		}
		
		return _searchData.getSearch();
	}
}

/// <summary>
/// 広場判定.
/// </summary>
public class EnemyConditionInJunctionData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定する方向.
	/// </summary>
	[UnityEngine.SerializeField]
	private Bit32 _dirs = default(Bit32);

	/// <summary>
	/// 判定条件広場判定 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionInJunction(_dirs);
	}
}

/// <summary>
/// 無敵かどうかの条件.
/// </summary>
public class EnemyConditionInvincibleData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定条件無敵中 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionInvincible();
	}
}

/// <summary>
/// 攻撃中かどうかの条件.
/// </summary>
public class EnemyConditionIsAttackingData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定条件攻撃中 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionIsAttacking();
	}
}

/// <summary>
/// 被ダメージかどうかの条件.
/// </summary>
public class EnemyConditionIsDamagedData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定条件被ダメージ のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionIsDamaged();
	}
}

/// <summary>
/// 死亡しているかどうかの条件.
/// </summary>
public class EnemyConditionIsDeadData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定条件死亡 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionIsDead();
	}
}

/// <summary>
/// 対象の存在の条件.
/// </summary>
public class EnemyConditionIsExistData : AbstractEnemyConditionData
{
	/// <summary>
	/// チェック対象.
	/// </summary>
	[UnityEngine.SerializeField]
	private Bit32 _checkTargets = default(Bit32);

	/// <summary>
	/// オフセット.
	/// </summary>
	[UnityEngine.SerializeField]
	private IntVector3 _offset = IntVector3.ZERO;

	/// <summary>
	/// 判定条件対象の存在 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionIsExist(_checkTargets, _offset);
	}
}

/// <summary>
/// エリア属性で床が指定と同一かどうかの条件.
/// </summary>
public class EnemyConditionIsIncludeFloorBlockPropertyData : AbstractEnemyConditionData
{
	/// <summary>
	/// エリア属性.
	/// </summary>
	[UnityEngine.SerializeField]
	private Bit32 _blockProperty = default(Bit32);

	/// <summary>
	/// 判定条件エリア属性で床が指定のどれかと同一 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionIsIncludeFloorBlockProperty(_blockProperty);
	}
}

/// <summary>
/// スタン中かどうかの条件.
/// </summary>
public class EnemyConditionIsStunData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定条件スタン中 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionIsStun();
	}
}

/// <summary>
/// 行動出来る条件.
/// </summary>
public class EnemyConditionMovableData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定条件行動出来る のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionMovable();
	}
}

/// <summary>
/// 指定距離移動完了条件.
/// </summary>
public class EnemyConditionMovedData : AbstractEnemyConditionData
{
	/// <summary>
	/// 距離.
	/// </summary>
	[UnityEngine.SerializeField]
	private int _distance = 0;

	/// <summary>
	/// 判定条件指定距離移動完了 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionMoved(_distance);
	}
}

/// <summary>
/// 否定条件.
/// </summary>
public class EnemyConditionNotData : AbstractEnemyConditionData
{
	/// <summary>
	/// 否定する条件データ.
	/// </summary>
	[UnityEngine.SerializeField]
	private AbstractEnemyConditionData _conditionData = null;

	/// <summary>
	/// 判定条件否定 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		// An unset inner condition still produces a Not wrapper, holding null as its inner
		// condition.
		return new EnemyConditionNot((_conditionData == null) ? null : _conditionData.createCondition());
	}
}

/// <summary>
/// 特殊処理ステータス条件.
/// </summary>
public class EnemyConditionProcessStatusData : AbstractEnemyConditionData
{
	/// <summary>
	/// 特殊処理ステータス.
	/// </summary>
	[UnityEngine.SerializeField]
	private EnemyDef.PROCESS_STATUS _processStatus;

	/// <summary>
	/// 判定条件特殊処理ステータス のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionProcessStatus(_processStatus);
	}
}

/// <summary>
/// ランダム結果正の条件.
/// </summary>
public class EnemyConditionRandomData : AbstractEnemyConditionData
{
	/// <summary>
	/// 確率.
	/// </summary>
	[UnityEngine.SerializeField]
	private float _percent = 0f;

	/// <summary>
	/// 判定条件ランダム結果正 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		// The value is passed on unchanged; its scale and range are set by EnemyConditionRandom.
		return new EnemyConditionRandom(_percent);
	}
}

/// <summary>
/// スタン要求条件.
/// </summary>
public class EnemyConditionStunRequestData : AbstractEnemyConditionData
{
	/// <summary>
	/// 判定条件スタン要求 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionStunRequest();
	}
}

/// <summary>
/// 時間経過条件.
/// </summary>
public class EnemyConditionTimeData : AbstractEnemyConditionData
{
	/// <summary>
	/// 時間.
	/// </summary>
	[UnityEngine.SerializeField]
	private float _time = 0f;

	/// <summary>
	/// 判定条件時間加算 のインスタンスを生成.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public override IEnemyCondition createCondition()
	{
		return new EnemyConditionTime(_time);
	}
}

//-----------------------------------------------------------------------------------
// 個別の結合条件SubProcess.
//-----------------------------------------------------------------------------------
/// <summary>
/// SubProcess判定爆弾存在抽象クラス.
/// </summary>
public abstract class AbstractEnemyConditionExistBombSubProcessData : AbstractEnemyConditionSubProcessData
{
	/// <summary>
	/// 検索に使用するサーチのインスタンスを取得.
	/// </summary>
	/// <returns>検索に使用するサーチのインスタンス.</returns>
	public abstract EnemyConditionExistBomb.ISearch getSearch();
}

/// <summary>
/// SubProcess判定プレイヤー存在抽象クラス.
/// </summary>
public abstract class AbstractEnemyConditionExistPlayerSubProcessData : AbstractEnemyConditionSubProcessData
{
	/// <summary>
	/// 検索に使用するサーチのインスタンスを取得.
	/// </summary>
	/// <returns>検索に使用するサーチのインスタンス.</returns>
	public abstract EnemyConditionExistPlayer.ISearch getSearch();
}

/// <summary>
/// SubProcess基底抽象クラス.
/// </summary>
public abstract class AbstractEnemyConditionSubProcessData : UnityEngine.ScriptableObject
{
}

/// <summary>
/// SubProcess爆弾の存在をチェック(十字).
/// </summary>
public class EnemyConditionExistBombSubProcessSearchCrossData : AbstractEnemyConditionExistBombSubProcessData
{
	/// <summary>
	/// 距離.
	/// </summary>
	[UnityEngine.SerializeField]
	private int _distance = 0;

	/// <summary>
	/// 検索に使用するサーチのインスタンスを取得.
	/// </summary>
	/// <returns>検索に使用するサーチのインスタンス.</returns>
	public override EnemyConditionExistBomb.ISearch getSearch()
	{
		// Each call builds a new search object, so conditions built from the same asset share no
		// search state.
		return new EnemyConditionExistBomb.SearchCross(_distance);
	}
}

/// <summary>
/// SubProcess爆弾の存在をチェック(現在位置).
/// </summary>
public class EnemyConditionExistBombSubProcessSearchCurPosData : AbstractEnemyConditionExistBombSubProcessData
{
	/// <summary>
	/// 検索に使用するサーチのインスタンスを取得.
	/// </summary>
	/// <returns>検索に使用するサーチのインスタンス.</returns>
	public override EnemyConditionExistBomb.ISearch getSearch()
	{
		return new EnemyConditionExistBomb.SearchCurPos();
	}
}

/// <summary>
/// SubProcess爆弾の存在をチェック(一直線).
/// </summary>
public class EnemyConditionExistBombSubProcessSearchLineData : AbstractEnemyConditionExistBombSubProcessData
{
	/// <summary>
	/// 距離.
	/// </summary>
	[UnityEngine.SerializeField]
	private int _distance = 0;

	/// <summary>
	/// 検索に使用するサーチのインスタンスを取得.
	/// </summary>
	/// <returns>検索に使用するサーチのインスタンス.</returns>
	public override EnemyConditionExistBomb.ISearch getSearch()
	{
		return new EnemyConditionExistBomb.SearchLine(_distance);
	}
}

/// <summary>
/// SubProcessプレイヤーの存在をチェック(エリア).
/// </summary>
public class EnemyConditionExistPlayerSubProcessSearchAreaData : AbstractEnemyConditionExistPlayerSubProcessData
{
	/// <summary>
	/// 距離.
	/// </summary>
	[UnityEngine.SerializeField]
	private int _distance = 0;

	/// <summary>
	/// 登り可能かどうか.
	/// </summary>
	[UnityEngine.SerializeField]
	private bool _canClimb = false;

	/// <summary>
	/// 落下可能かどうか.
	/// </summary>
	[UnityEngine.SerializeField]
	private bool _canFall = false;

	/// <summary>
	/// 検索に使用するサーチのインスタンスを取得.
	/// </summary>
	/// <returns>検索に使用するサーチのインスタンス.</returns>
	public override EnemyConditionExistPlayer.ISearch getSearch()
	{
		// Each call returns a new search, so enemies sharing this asset do not share search state.
		return new EnemyConditionExistPlayer.SearchArea(_distance, _canClimb, _canFall);
	}
}

/// <summary>
/// SubProcessプレイヤーの存在をチェック(十字).
/// </summary>
public class EnemyConditionExistPlayerSubProcessSearchCrossData : AbstractEnemyConditionExistPlayerSubProcessData
{
	/// <summary>
	/// 距離.
	/// </summary>
	[UnityEngine.SerializeField]
	private int _distance = 0;

	/// <summary>
	/// 登り可能かどうか.
	/// </summary>
	[UnityEngine.SerializeField]
	private bool _canClimb = false;

	/// <summary>
	/// 落下可能かどうか.
	/// </summary>
	[UnityEngine.SerializeField]
	private bool _canFall = false;

	/// <summary>
	/// 検索に使用するサーチのインスタンスを取得.
	/// </summary>
	/// <returns>検索に使用するサーチのインスタンス.</returns>
	public override EnemyConditionExistPlayer.ISearch getSearch()
	{
		return new EnemyConditionExistPlayer.SearchCross(_distance, _canClimb, _canFall);
	}
}

/// <summary>
/// SubProcessプレイヤーの存在をチェック(一直線).
/// </summary>
public class EnemyConditionExistPlayerSubProcessSearchLineData : AbstractEnemyConditionExistPlayerSubProcessData
{
	/// <summary>
	/// 距離.
	/// </summary>
	[UnityEngine.SerializeField]
	private int _distance = 0;

	/// <summary>
	/// 登り可能かどうか.
	/// </summary>
	[UnityEngine.SerializeField]
	private bool _canClimb = false;

	/// <summary>
	/// 落下可能かどうか.
	/// </summary>
	[UnityEngine.SerializeField]
	private bool _canFall = false;

	/// <summary>
	/// 検索に使用するサーチのインスタンスを取得.
	/// </summary>
	/// <returns>検索に使用するサーチのインスタンス.</returns>
	public override EnemyConditionExistPlayer.ISearch getSearch()
	{
		return new EnemyConditionExistPlayer.SearchLine(_distance, _canClimb, _canFall);
	}
}
