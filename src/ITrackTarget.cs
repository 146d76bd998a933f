using UnityEngine;

/// <summary>
/// Something an escort target can follow: a player, or another escort target, which makes a line
/// of them. Each one knows the escort target walking right behind it.
/// </summary>
public interface ITrackTarget
{
	/// <summary>World position.</summary>
	Vector3 pos { get; }
	/// <summary>The map cell it is in.</summary>
	IntVector3 idx { get; }
	/// <summary>Facing, snapped to a grid axis.</summary>
	IntVector3 fixForward { get; }
	bool isDead { get; }
	/// <summary>Whether it is carried by something else (a moving block) right now.</summary>
	bool isEntrust { get; }
	BattleDef.UNIT_TYPE unitType { get; }
	/// <summary>The escort target following right behind, or null.</summary>
	EscortTarget behindEscortTarget { get; set; }
}
