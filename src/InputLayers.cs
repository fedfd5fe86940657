/*
 * Bit flags naming input layers; InputManager runs a binding only when its layers overlap the
 * active ones.
 */
using System;

[Flags]
public enum InputLayers
{
    None = 0,
    Player = 1
}
