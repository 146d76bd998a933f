/*
 * Hashes the model's animator parameter names and one state tag once, when the struct's statics
 * are first touched, so the Player code hands the Animator plain ints instead of strings.
 */
using UnityEngine;

public partial class Player
{
	/// <summary>
	/// The character model's animator parameters (hashed once) and the tag of its special skill
	/// states, which CharacterModel.getCurAnimHash reports.
	/// </summary>
	public struct ANIM
	{
		/// <summary>How fast the legs go (the stick's tilt); it winds down when the player stops.</summary>
		public static readonly int FLOAT_SPEED					= Animator.StringToHash("speed");
		public static readonly int BOOL_END						= Animator.StringToHash("end");
		/// <summary>
		/// throwLiftBomb and dropLiftBomb clear it as soon as the hands are empty, whether or not
		/// the throw flies.
		/// </summary>
		public static readonly int BOOL_HAS_BOMB				= Animator.StringToHash("hasBomb");
		public static readonly int BOOL_IS_EXEC_SPECIAL_SKILL	= Animator.StringToHash("isExecSpecialSkill");
		public static readonly int TRIG_START_SP_IDLE			= Animator.StringToHash("startSpIdle");
		public static readonly int TRIG_START_PUNCH				= Animator.StringToHash("startPunch");
		public static readonly int TRIG_START_KICK				= Animator.StringToHash("startKick");
		public static readonly int TRIG_START_THROW				= Animator.StringToHash("startThrow");
		public static readonly int TRIG_START_STUN				= Animator.StringToHash("startStun");
		public static readonly int TRIG_END_STUN				= Animator.StringToHash("endStun");
		public static readonly int TRIG_START_BOUND				= Animator.StringToHash("startBound");
		public static readonly int TRIG_END_BOUND				= Animator.StringToHash("endBound");
		public static readonly int TRIG_START_SLIP				= Animator.StringToHash("startSlip");
		public static readonly int TRIG_END_SLIP				= Animator.StringToHash("endSlip");
		/// <summary>
		/// dieByMap picks this pair for causes other than LEAP and FALL, by the dot of the facing
		/// with the threat's way: facing +z with a threat toward +z gives 1 &gt; 0, a hit in the
		/// back, so the BACK trigger plays.
		/// </summary>
		public static readonly int TRIG_LAND_DEADH_BY_FRONT		= Animator.StringToHash("landDeathByFront");
		public static readonly int TRIG_LAND_DEADH_BY_BACK		= Animator.StringToHash("landDeathByBack");
		/// <summary>
		/// Used for a fire death (COD.LEAP). A threat with no way becomes minus the facing, so its
		/// dot is negative and the FRONT trigger plays.
		/// </summary>
		public static readonly int TRIG_LEAP_DEADH_BY_FRONT		= Animator.StringToHash("leapDeathByFront");
		public static readonly int TRIG_LEAP_DEADH_BY_BACK		= Animator.StringToHash("leapDeathByBack");
		public static readonly int TRIG_PRESS_DEADH				= Animator.StringToHash("pressDeath");
		/// <summary>
		/// Played for leaving the map or standing on a hell block, with no killer.
		/// </summary>
		public static readonly int TRIG_FALL_DEATH				= Animator.StringToHash("fallDeath");
		public static readonly int TRIG_WIN						= Animator.StringToHash("win");
		public static readonly int TRIG_LOSE					= Animator.StringToHash("lose");
		public static readonly int TRIG_RESET					= Animator.StringToHash("reset");
		public static readonly int TRIG_ONE_SHOT_SPECIAL_SKILL	= Animator.StringToHash("oneShotSpecialSkill");
		/// <summary>The tag of the special skill states.</summary>
		public static readonly int TAG_SPECIAL_SKILL			= Animator.StringToHash("specialSkill");
	}
}
