// The graphic effect container's namespaces. The scripts import GrpEffectContainer and alias
// GrpEffectContainer.Def (Player.SkillsGolemBombToShield.cs) but use nothing from them, so they
// declare nothing.
namespace GrpEffectContainer.Def
{
}
