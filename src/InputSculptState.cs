/// <summary>
/// The general sculpt mode. Its tools run as their own input states (SCULPT_RESET,
/// SCULPT_SIDE_MATCH, SCULPT_WHOLE, SCULPT_CORNER); SculptMode names them for the menu icons and
/// labels.
/// </summary>
public class InputSculptState : InputBaseState
{
    public enum SculptMode
    {
        RESET = 0,
        SIDE_MATCH = 1,
        WHOLE = 2,
        CORNER = 3,
    }

    public InputSculptState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }
}
