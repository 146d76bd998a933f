// The graphic effect container's namespaces. The scripts import GrpEffectContainer and alias
// GrpEffectContainer.Def (Player.9.cs) but use nothing from them, so they declare nothing.
namespace GrpEffectContainer.Def
{
}
