/// <summary>
/// Creates one NPC for each player index in a given list and drives them. NPCs are held twice:
/// _npcs in list order, which is also the NPC index, and _correspondanceTable by player index.
/// Player, revenge-cart and respawn callbacks arrive by player index and go through that table to
/// the matching NPC. Players without an NPC are ignored. The expected call order is init, then
/// create, then update each frame, with resetAll as needed and destroy at the end.
/// </summary>
public class NPCController : Player.IActionListener, Player.IChangeParamsListener, RevengeCart.IActionListener, PlayerRespawn.IActionListener
{
	//フィールド
	private NPC[] _npcs;
	/// <summary>
	/// Sized to playerMax and indexed by player index. A slot stays null for any player that has no
	/// NPC.
	/// </summary>
	private NPC[] _correspondanceTable;
	
	//プロパティ
	public int npcCount { get{ return _npcs == null ? 0 : _npcs.Length; } }

	
    //コンストラクタ
	public NPCController()
	{
	}

    //メソッド
    public void init(Map map, InfluenceMap influenceMap, PlayerController player, RevengeCartController revengeCart, PlayerRespawnController playerRespawn, int[] npcPlayerIds)
	{
		// With a null or empty list both arrays stay null, so every later call does nothing and
		// every lookup returns null.
		if (npcPlayerIds == null)
		{
			return;
		}
		
		int npcCnt = npcPlayerIds.Length;
		
		if (npcCnt <= 0)
		{
			return;
		}
		
		// Sized to the whole id list, so a skipped id leaves a null slot. This keeps NPC index i
		// lined up with npcPlayerIds[i] and with npcInfos[i] in create.
		_npcs = new NPC[npcCnt];
		
		_correspondanceTable = new NPC[player.playerMax];
		
		for (int i = 0; i < npcCnt; i++)
		{
			int playerIndex = npcPlayerIds[i];
			
			// Ids outside the player range are skipped. For example, with playerMax 4 and ids
			// {1,5,3}, _npcs[1] stays null while table slots 1 and 3 are filled.
			if (playerIndex <= -1 || playerIndex >= player.playerMax)
			{
				continue;
			}
			
			// The NPC is allocated before the player check and is simply dropped if the player is
			// missing.
			NPC npc = new NPC();
			
			Player pPlayer = player.getPlayer(playerIndex);
			
			if (pPlayer == null)
			{
				continue;
			}
			
			// Revenge cart and respawn are optional, and a null controller gives the NPC a null
			// part. Both are looked up with the same player index as the player.
			RevengeCart pRevengeCart = revengeCart != null ? revengeCart.getRevengeCart(playerIndex) : null;
			
			PlayerRespawn pPlayerRespawn = playerRespawn != null ? playerRespawn.getPlayerRespawnByPlayerIndex(playerIndex) : null;
			
			// The NPC receives its list position i, not its player index.
			npc.init(i, influenceMap, map, player, pPlayer, pRevengeCart, pPlayerRespawn);
			
			_npcs[i] = npc;
			
			// If a player index repeats, the later NPC takes the table slot. The earlier one stays
			// in _npcs and still gets update and reset calls.
			_correspondanceTable[playerIndex] = npc;
		}
	}
	
	
	public void create(NPC.Info[] npcInfos)
	{
        if (_npcs == null || npcInfos == null || npcInfos.Length <= 0)
		{
			return;
		}
		
		for (int i = 0; i < _npcs.Length; i++)
		{
			NPC npc = _npcs[i];
			
			if (npc == null)
			{
				continue;
			}
			
			// If fewer infos than NPCs are given, the loop stops here and the remaining NPCs are
			// never created. For example, 3 NPCs with 2 infos leaves NPC 2 uncreated.
			if (i >= npcInfos.Length)
			{
				return;
			}
			
			// Infos pair with NPCs by list position.
			npc.create(npcInfos[i]);
		}
	}
	
	
	public void resetAll()
	{
		if (_npcs == null)
		{
			return;
		}
		
        for (int i = 0; i < _npcs.Length; i++)
        {
            NPC npc = _npcs[i];

            if (npc == null)
            {
                continue;
            }

            npc.reset();
        }
	}
	
    /// <summary>
    /// After destroy, npcCount is 0 and all lookups return null until init runs again.
    /// </summary>
    public void destroy()
	{
		if (_npcs != null)
		{
            for (int i = 0; i < _npcs.Length; i++)
            {
                NPC npc = _npcs[i];

                if (npc == null)
                {
                    continue;
                }

                npc.destroy();

                _npcs[i] = null;
            }
			
			_npcs = null;
		}
		
		if (_correspondanceTable != null)
		{
			// Entries are only cleared here, because each NPC was already destroyed once through
			// _npcs.
			for (int i = 0; i < _correspondanceTable.Length; i++)
			{
				_correspondanceTable[i] = null;
			}
			
			_correspondanceTable = null;
		}
	}


	public void update()
	{
		if (_npcs == null)
		{
			return;
		}
		
        // NPCs update one after another in list order, and empty slots are skipped.
        for (int i = 0; i < _npcs.Length; i++)
        {
            NPC npc = _npcs[i];

            if (npc == null)
            {
                continue;
            }
            
            npc.update();
        }
	}
	
	
	public bool isNpc(int playerIndex)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		return npc != null;
	}
	
	
	public NPC getNpcByPlayerIndex(int playerIndex)
	{
		// Returns null before init, after destroy, or for an index out of range.
		if (_correspondanceTable == null || playerIndex < 0 || playerIndex >= _correspondanceTable.Length)
		{
			return null;
		}
		
		return _correspondanceTable[playerIndex];
	}
	
	
	public void onStartPlayer(int playerIndex)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onStartPlayer();
	}
	
	
	public void onGetItem(int playerIndex, ItemTypedef.TYPE itemType, bool isPosi)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onGetItem(itemType, isPosi);
	}


    /// <summary>
    /// Item drops are not passed on, and neither are the other empty callbacks below.
    /// </summary>
    public void onDropItem(int playerIndex, ItemTypedef.TYPE itemType)
    {
    }


    public void onPutBomb(int playerIndex)
    {
        NPC npc = getNpcByPlayerIndex(playerIndex);

        if (npc == null)
        {
            return;
        }

        npc.onPutBomb();
    }
	
	
	public void onKickBomb(int playerIndex)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onKickBomb();
	}
	
	
	public void onPunchBomb(int playerIndex)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onPunchBomb();
	}
	
	
	public void onLiftBomb(int playerIndex)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onLiftBomb();
	}
	
	
	public void onThrowBomb(int playerIndex)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);

    	if (npc == null)
		{
			return;
		}
		
		npc.onThrowBomb();
	}
	
	
	public void onPutSpecialBomb(int playerIndex)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onPutSpecialBomb();
	}


    public void onFailedToInvokeSpecialSkill(int playerIndex)
    {
    }
	
	
    public void onHitFire(int playerIndex, int fireInvokerIndex)
    {
    }


	public void onPreDyingPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
	}
	
	
	/// <summary>
	/// Only the final death reaches the NPC; the pre-dying notice is ignored.
	/// </summary>
	public void onDeadPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}

        npc.onDeadPlayer();
	}


    public void onChangePlayerSpeedLv(int playerIndex, int speedLv)
    {
        NPC npc = getNpcByPlayerIndex(playerIndex);

        if (npc == null)
        {
            return;
        }

        npc.onChangePlayerSpeedLv(speedLv);
    }
	
	
	public void onChangePlayerFirepower(int playerIndex, int firepower)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onChangePlayerFirepower(firepower);
	}
	
	
	public void onChangePlayerBombMax(int playerIndex, int bombMax)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onChangePlayerBombMax(bombMax);
	}
	
	
	public void onChangePlayerKickable(int playerIndex, bool kickable)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onChangePlayerKickable(kickable);
	}
	
	
	public void onChangePlayerPunchable(int playerIndex, bool punchable)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onChangePlayerPunchable(punchable);
	}
	
	
	public void onChangePlayerLiftable(int playerIndex, bool liftable)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onChangePlayerLiftable(liftable);
	}
	
	
	public void onChangePlayerFullFire(int playerIndex, bool fullFire)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onChangePlayerFullFire(fullFire);
	}
	
	
	public void onChangePlayerBombType(int playerIndex, Bomb.TYPE bombType)
	{
		NPC npc = getNpcByPlayerIndex(playerIndex);
		
		if (npc == null)
		{
			return;
		}
		
		npc.onChangePlayerBombType(bombType);
	}
	
	
	public void onStartPlayerSkillCoolTime(int playerIndex)
	{
	}
	
	
	public void onChangePlayerSkillCoolTime(int playerIndex, float remainingTime, float coolTime)
	{
	}
	
	
	public void onEndPlayerSkillCoolTime(int playerIndex)
	{
	}
	
	
	public void onStartPlayerStatusEffect(int playerIndex, Player.StatusEffect.TYPE type, Player.StatusEffectOption option)
	{
	}
	
	
	public void onEndPlayerStatusEffect(int playerIndex, Player.StatusEffect.TYPE type, Player.StatusEffectOption option)
	{
	}


    /// <summary>
    /// The cart index is used as a player index, matching init, where each cart is fetched with the
    /// NPC's player index.
    /// </summary>
    public void onStartRevengeCart(int revengeCartIndex)
    {
        NPC npc = getNpcByPlayerIndex(revengeCartIndex);

        if (npc == null)
        {
            return;
        }

        npc.onStartRevengeCart();
    }


    public void onEndRevengeCart(int revengeCartIndex)
    {
        NPC npc = getNpcByPlayerIndex(revengeCartIndex);

        if (npc == null)
        {
            return;
        }

        npc.onEndRevengeCart();
    }


    public void onReloadBomb(int revengeCartIndex)
    {
        NPC npc = getNpcByPlayerIndex(revengeCartIndex);

        if (npc == null)
        {
            return;
        }

        // A cart reload reaches the NPC as onLiftBomb.
        npc.onLiftBomb();
    }


    public void onChangeWaitRespawnRemainingTime(int playerIndex, float remainingSec, float respawnTimeSec)
    {
    }


    /// <summary>
    /// Start and end of the respawn wait are forwarded; the remaining-time ticks are not.
    /// </summary>
    public void onStartWaitRespawn(int playerIndex)
    {
        NPC npc = getNpcByPlayerIndex(playerIndex);

        if (npc == null)
        {
            return;
        }

        npc.onStartPlayerRespawn();
    }


    public void onEndWaitRespawn(int playerIndex)
    {
        NPC npc = getNpcByPlayerIndex(playerIndex);

        if (npc == null)
        {
            return;
        }

        npc.onEndPlayerRespawn();
    }


    /// <summary>
    /// Indexed by list position, so it can return null for a slot whose id was skipped.
    /// </summary>
    public NPC getNPC(int npcIndex)
    {
        if (_npcs == null || npcIndex < 0 || npcIndex >= _npcs.Length)
        {
            return null;
        }

        return _npcs[npcIndex];
    }
}
