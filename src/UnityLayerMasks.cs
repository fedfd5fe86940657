using System;

/// <summary>
/// Bit masks of the layers in UnityLayer.
/// </summary>
[Flags]
public enum UnityLayerMasks
{
    None = 0,
    Default = 1 << (int)UnityLayer.Default,
    Wizard = 1 << (int)UnityLayer.Wizard,
    Enemy = 1 << (int)UnityLayer.Enemy,
    Gui = 1 << (int)UnityLayer.Gui
}
