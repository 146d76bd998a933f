// The battle's namespace. PlayerRespawn, PlayerRespawnController, PlayerItemDropController and
// RenbakuCounter import it and use nothing from it, so it declares nothing.
namespace BomberseBattle.Game.Battle
{
}
