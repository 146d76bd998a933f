// Stand-in for the reactive and async-task library (UniRx, UniRx.Async): the scripts (AbstractMainMenuScene, GPUtilityButtonPanel) import the namespaces and call nothing from them.
namespace UniRx.Async
{
	// A namespace exists only through a type (UniRx exists through UniRx.Async).
	internal static class NamespaceAnchor { }
}
