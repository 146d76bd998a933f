//------------------------------------------------------
// Namespace imported by GPInetFreeReadyState; no caller names a type in it.
namespace JoinCbTypedef
{
}
