/// <summary>
/// A spell of a combo or an archetype: it runs for its duration.
/// </summary>
public class TimedSpell : IMagic
{
}
