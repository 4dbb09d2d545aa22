/// <summary>
/// The game's own data for the character update; the character needs none beyond the package's
/// context.
/// </summary>
public struct FirstPersonCharacterUpdateContext
{
}
