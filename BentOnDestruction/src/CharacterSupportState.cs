/// <summary>
/// Three character support states with explicit values: Unsupported 0, Sliding 1, Supported 2.
/// </summary>
public enum CharacterSupportState
{
    Unsupported = 0,
    Sliding = 1,
    Supported = 2,
}
