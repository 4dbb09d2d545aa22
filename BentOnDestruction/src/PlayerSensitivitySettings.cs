/// <summary>
/// Multiplier applied to mouse and right-stick look input.
/// </summary>
public static class PlayerSensitivitySettings
{
    public static float LookSensitivity = 1f;
}
