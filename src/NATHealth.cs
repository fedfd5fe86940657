/// <summary>
/// Result of the network test; the names are part of the NAT symbol's sprite names.
/// </summary>
public enum NATHealth
{
    Unknown,
    Good,
    Limited,
    Bad
}
