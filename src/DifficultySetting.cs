/// <summary>
/// Two difficulty levels, Normal (0) and Hard (1), by declaration order.
/// </summary>
public enum DifficultySetting
{
    Normal,
    Hard
}
