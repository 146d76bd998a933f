/*
 * UI Image that skips mask stencil materials, so masks never clip it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoMaskableImage : Image
{
    public override Material GetModifiedMaterial(Material baseMaterial)
    {
        return baseMaterial;
    }
}
