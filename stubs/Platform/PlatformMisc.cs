// Stand-in for the small platform libraries that the scripts name: nn (SDK result), FUSE_MP (matchmaking plugin's struct), and the namespaces imported without use (XInput, gu3.Extensions, madmin.table).
using System.Runtime.InteropServices;

namespace nn
{
	/// <summary>
	/// An SDK call's result; the scripts only keep one in a field.
	/// </summary>
	public struct Result
	{
	}
}

namespace FUSE_MP
{
	/// <summary>
	/// The search attributes handed to the matchmaking plugin, whose native library is never called.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SessionSearchMetadata
	{
	}
}

// The scripts import these namespaces and call nothing from them; a namespace exists only through a type.
namespace XInput { internal static class NamespaceAnchor { } }
namespace gu3.Extensions { internal static class NamespaceAnchor { } }
namespace madmin.table { internal static class NamespaceAnchor { } }
