using TMPro;

/// <summary>
/// The local player's colony name. Editing it and ending the edit renames the colony through a
/// user command, so every peer sees the same name.
/// </summary>
public class ColonyNameUI : BaseMonoBehaviour
{
    public TMP_InputField nameIpt;

    public void InitGame()
    {
        nameIpt.text = Player.me.colonyName;
    }

    public void OnEndEdit(string newName)
    {
        if (string.IsNullOrEmpty(newName) || newName == Player.me.colonyName)
        {
            nameIpt.text = Player.me.colonyName;
            return;
        }

        Game.instance.RecordUserCommand(new ChangeColonyNameUserCommand(newName), Player.me);
    }
}
