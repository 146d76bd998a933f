// The new face data's namespace. AbstractMainMenuScene.cs imports it and uses nothing from it, so
// it declares nothing.
namespace NewFaceData
{
}
