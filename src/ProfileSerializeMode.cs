/// <summary>
/// Which parts of the profile Base64Encode writes: everything, or only money and items (cloud).
/// </summary>
public enum ProfileSerializeMode
{
    Full,
    ItemsOnly
}
