//------------------------------------------------------
/// <summary>
/// Setting definitions; the menu scripts import it with `using static`.
/// </summary>
public static class SettingTypedef
{
}
