// Stand-in for the tween library (DG.Tweening): the scripts (AbstractMainMenuScene, GPTeamSelector) import the namespace and call nothing from it.
namespace DG.Tweening
{
	// A namespace exists only through a type.
	internal static class NamespaceAnchor { }
}
