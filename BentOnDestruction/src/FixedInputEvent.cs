/// <summary>
/// An input event stamped with the fixed tick it was made in, so a press seen in a variable-rate
/// frame is read by exactly one fixed step: the one running at that tick.
/// </summary>
public struct FixedInputEvent
{
    private bool _wasEverSet;
    private uint _lastSetTick;

    public void Set(uint tick)
    {
        _lastSetTick = tick;
        _wasEverSet = true;
    }

    public bool IsSet(uint tick)
    {
        return _wasEverSet && tick == _lastSetTick;
    }
}
