/// <summary>
/// What a spell does after Invoke: nothing more (Stop), done at once (Succeeded), runs while the
/// touch is held (Continue) or runs to its end (AlwaysContinue).
/// </summary>
public enum MagicContinueMode
{
    Stop,
    Succeeded,
    Continue,
    AlwaysContinue
}
