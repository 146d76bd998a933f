/*
 * Pairs a player with an integer count in public fields.
 */
using UnityEngine;
using BomberseBattle.Game.Battle;

public class RenbakuCounter
{
	public Player player;
	public int count;
	public RenbakuCounter(Player _player, int _count)
	{
		player = _player;
		count = _count;
	}
}
