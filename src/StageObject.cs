// The stage objects' namespace. The gimmick blocks import it (AbstractShaftBlock.cs,
// AbstractSwitch.cs) and use nothing from it, so it declares nothing.
namespace StageObject
{
}
