// The sprite data definitions' namespace. The scripts import it
// (Player.SkillSlideMineAndContinuousBomb.cs) and use nothing from it, so it declares nothing.
namespace SpriteDataDef
{
}
