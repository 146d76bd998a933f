/*
 * Maps item type values to effect objects that change a player's status when an item is taken and
 * undo that change when it is lost. exec passes on the result of the status call, so a change the
 * status refuses reports failure. lost applies the opposite change and returns nothing. getProcess
 * looks a type up by its int value and returns null for 0 or for any value without an entry.
 */
using System.Collections.Generic;

public static class ItemEffect
{
	/// <summary>
	/// In each status-changing class, exec and lost mirror each other, adding 1 and -1 to a counter
	/// or setting a flag true and false, and exec returns false for a null status.
	/// </summary>
	public class FireUp : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.addFirepower(1);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.addFirepower(-1);
			}
		}
	}

	public class FireDown : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.addFirepower(-1);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.addFirepower(1);
			}
		}
	}

	public class FireFull : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.setFullFire(fullFire: true);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.setFullFire(fullFire: false);
			}
		}
	}

	public class BombUp : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.addBomb(1);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.addBomb(-1);
			}
		}
	}

	public class BombDown : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.addBomb(-1);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.addBomb(1);
			}
		}
	}

	public class SpeedUp : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.addSpdLv(1);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.addSpdLv(-1);
			}
		}
	}

	public class SpeedDown : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.addSpdLv(-1);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.addSpdLv(1);
			}
		}
	}

	public class Punch : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.setPunchable(punchable: true);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.setPunchable(punchable: false);
			}
		}
	}

	public class PowerGlove : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.setLiftable(liftable: true);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.setLiftable(liftable: false);
			}
		}
	}

	public class Kick : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.setKickable(kickable: true);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.setKickable(kickable: false);
			}
		}
	}

	/// <summary>
	/// The three bomb-type effects undo themselves through resetBombType instead of restoring the
	/// type held before, so losing any one of them leaves whatever resetBombType sets.
	/// </summary>
	public class Remote : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.setBombType(Bomb.TYPE.REMOTE);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.resetBombType();
			}
		}
	}

	public class Penetration : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.setBombType(Bomb.TYPE.PENETRATION);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.resetBombType();
			}
		}
	}

	public class Elasticity : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			return status.setBombType(Bomb.TYPE.ELASTICITY);
		}

		public void lost(Player.Status status)
		{
			if (status != null)
			{
				status.resetBombType();
			}
		}
	}

	public class Skull : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			if (status == null)
			{
				return false;
			}
			// Passes the option on to startStatusEffect; lost does nothing, so this effect is not
			// undone here.
			return status.startStatusEffect(Player.StatusEffect.TYPE.SKULL, option, null);
		}

		public void lost(Player.Status status)
		{
		}
	}

	/// <summary>
	/// Key and Crystal succeed for any status, null included, and change nothing.
	/// </summary>
	public class Key : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			return true;
		}

		public void lost(Player.Status status)
		{
		}
	}

	public class Crystal : IProcess
	{
		public bool exec(Player.Status status, Player.StatusEffectOption option)
		{
			return true;
		}

		public void lost(Player.Status status)
		{
		}
	}

	public interface IProcess
	{
		bool exec(Player.Status status, Player.StatusEffectOption option);

		void lost(Player.Status status);
	}

	/// <summary>
	/// Keyed by type as int. Key 0 maps to null, so getProcess returns null for it just as for a
	/// missing key. Keys 13 and 14 are listed out of order, which has no effect on a dictionary.
	/// </summary>
	private static readonly Dictionary<int, IProcess> ITEM_PROCESSES = new Dictionary<int, IProcess>(17)
	{
		{ 0, null },
		{ 1, new FireUp() },
		{ 2, new FireDown() },
		{ 3, new FireFull() },
		{ 4, new BombUp() },
		{ 5, new BombDown() },
		{ 6, new SpeedUp() },
		{ 7, new SpeedDown() },
		{ 8, new Punch() },
		{ 9, new PowerGlove() },
		{ 10, new Kick() },
		{ 11, new Remote() },
		{ 12, new Penetration() },
		{ 14, new Elasticity() },
		{ 13, new Skull() },
		{ 15, new Key() },
		{ 16, new Crystal() }
	};

	/// <summary>
	/// Reading the static dictionary makes the class's static initializer run, so the table is
	/// built when this is called rather than at the first getProcess.
	/// </summary>
	public static void initStatic()
	{
		ITEM_PROCESSES.ContainsKey(0);
	}

	public static IProcess getProcess(ItemTypedef.TYPE itemType)
	{
		int key = (int)itemType;
		IProcess value = null;
		if (!ITEM_PROCESSES.TryGetValue(key, out value))
		{
			return null;
		}
		return value;
	}
}
