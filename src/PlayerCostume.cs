// The player costumes' namespace. Player.9.cs imports it and uses nothing from it, so it declares
// nothing.
namespace PlayerCostume
{
}
