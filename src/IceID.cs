/// <summary>
/// Ice kinds, with DEFAULT at zero and _NONE at 255.
/// </summary>
public enum IceID
{
    DEFAULT,
    _NONE = 255
}
