using System;

/// <summary>
/// Marks a ScriptableObject kept as a data asset (tutorial items and events).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class PersistentScriptableObjectAttribute : Attribute
{
}
