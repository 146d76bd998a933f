// The player costumes' namespace. Player.SkillsGolemBombToShield.cs imports it and uses nothing
// from it, so it declares nothing.
namespace PlayerCostume
{
}
