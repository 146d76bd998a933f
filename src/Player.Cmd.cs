using UnityEngine;

public partial class Player
{
	/// <summary>
	/// One frame's orders to a player, from the pad (CommandSetterFromBattleInput) or an NPC: a
	/// move (by a stick vector, or to a position), a facing, and one action. A value type, so the
	/// NPC's memory keeps each frame's copy and compares them with ==.
	/// </summary>
	public struct Cmd
	{
		//--------------------------------------------------
		// 変数
		//--------------------------------------------------
		/// <summary>How to move: by movDiff, or to movPos.</summary>
		public MOV_CMD movCmd;
		/// <summary>The stick vector on the ground plane (x, 0, z).</summary>
		public Vector3 movDiff;
		/// <summary>Where to be put, for MOV_CMD.POS.</summary>
		public Vector3 movPos;
		/// <summary>The move is taken with the input delay.</summary>
		public bool isMovDelay;

		/// <summary>Whether dir is to be faced.</summary>
		public DIR_CMD dirCmd;
		public Vector3 dir;

		public ACT_CMD actCmd;
		/// <summary>The action is taken with the input delay.</summary>
		public bool isActDelay;

		//--------------------------------------------------
		// メソッド
		//--------------------------------------------------
		/// <summary>Whether it orders anything at all.</summary>
		public bool isExists()
		{
			return movCmd != MOV_CMD.NONE || dirCmd != DIR_CMD.NONE || actCmd != ACT_CMD.NONE;
		}

		public void reset()
		{
			resetMov();
			resetDir();
			resetAct();
		}

		public void resetMov()
		{
			movCmd = MOV_CMD.NONE;
			movDiff = Vector3.zero;
			movPos = Vector3.zero;
			isMovDelay = false;
		}

		public void resetDir()
		{
			dirCmd = DIR_CMD.NONE;
			dir = Vector3.zero;
		}

		public void resetAct()
		{
			actCmd = ACT_CMD.NONE;
			isActDelay = false;
		}

		/// <summary>
		/// Lays cmd over this one: each part that cmd orders (move, facing, action) replaces this
		/// one's, the others stay, so the orders of one frame add up until the player takes them.
		/// </summary>
		public void overMerge( Cmd cmd )
		{
			if( cmd.movCmd != MOV_CMD.NONE ) {
				movCmd = cmd.movCmd;
				movDiff = cmd.movDiff;
				movPos = cmd.movPos;
				isMovDelay = cmd.isMovDelay;
			}
			if( cmd.dirCmd != DIR_CMD.NONE ) {
				dirCmd = cmd.dirCmd;
				dir = cmd.dir;
			}
			if( cmd.actCmd != ACT_CMD.NONE ) {
				actCmd = cmd.actCmd;
				isActDelay = cmd.isActDelay;
			}
		}

		public static bool operator ==( Cmd lhs, Cmd rhs )
		{
			return lhs.movCmd == rhs.movCmd && lhs.movDiff == rhs.movDiff && lhs.movPos == rhs.movPos && lhs.isMovDelay == rhs.isMovDelay
				&& lhs.dirCmd == rhs.dirCmd && lhs.dir == rhs.dir
				&& lhs.actCmd == rhs.actCmd && lhs.isActDelay == rhs.isActDelay;
		}

		public static bool operator !=( Cmd lhs, Cmd rhs )
		{
			return !( lhs == rhs );
		}

		public override bool Equals( object obj )
		{
			return obj is Cmd && this == (Cmd)obj;
		}

		public override int GetHashCode()
		{
			return ( (int)movCmd * 31 + (int)dirCmd ) * 31 + (int)actCmd;
		}
	}
}
