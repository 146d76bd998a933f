// The sprite animation control data's namespaces. The scripts alias SpriteAnimCtrlData.Root,
// .Anim and .Pattern (Player.SkillsShieldToTemptationField.cs) but use nothing from them, so they
// declare nothing.
namespace SpriteAnimCtrlData.Root
{
}

namespace SpriteAnimCtrlData.Anim
{
}

namespace SpriteAnimCtrlData.Pattern
{
}
