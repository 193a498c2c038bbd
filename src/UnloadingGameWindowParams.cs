/*
 * Carries a mode value to an UnloadingGameWindow when it opens.
 */
using MiroRix.UI;

public class UnloadingGameWindowParams : WindowParams  {
    public UnloadingGameWindow.Mode mode;
}
