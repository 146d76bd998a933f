//------------------------------------------------------
// Namespace imported by GPUtilityButtonPanel; no caller names a type in it.
namespace Network
{
}
