/*
 * Bit flags, one power of two each, so element sets combine by bitwise OR.
 */
using System;

[Flags]
public enum Elements
{
    None = 0,
    Fire = 1,
    Cold = 2,
    Water = 4,
    Physical = 8,
    Steam = 16,
    Ice = 32
}
