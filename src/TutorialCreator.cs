/// <summary>
/// Base for classes whose Create builds one scenario's tutorial definition.
/// </summary>
public abstract class TutorialCreator
{
    public abstract TutorialBase Create();
}
