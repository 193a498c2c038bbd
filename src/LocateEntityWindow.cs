/*
 * Lets the user type a numeric entity uid, looks the entity up in the running game, and on success
 * selects it, moves the camera to it and closes. The OK button and the Return key both go through
 * RunSubmit, which either closes the window or shows TrySubmit's failure text in the error group.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MiroRix.UI;
using TMPro;
using I2.Loc;
using UnityEngine.EventSystems;

public class LocateEntityWindow : ProjectRomeWindow
{
    public TMP_InputField nameIpt;
    public GameObject errorGrp;
    public TextMeshProUGUI errorLbl;

    /// <summary>
    /// Returns false with a message on bad input or an unknown uid. The text is trimmed first, so "
    /// 42 " parses as 42 while "abc" gives "Invalid input".
    /// </summary>
    private bool TrySubmit(out string resultStr)
    {
        resultStr = "";

        int uId;
        if (!int.TryParse(nameIpt.text.Trim(), out uId))
        {
            resultStr = "Invalid input";
            return false;
        }
        Entity entity = Game.instance.GetEntityByUId<Entity>(uId);
        if (entity == null)
        {
            resultStr = ReusableData.FormatString("Could not find entity with uid: {0}", uId);
            return false;
        }
        // Centring comes after the headquarters move and the selection, so it decides the final
        // view.
        CameraManager.instance.GoToSafeHeadquartersPos();
        GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section._AUTO);
        CameraManager.instance.CentreOnFloorPosition(entity, 0.35f);
        return true;
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        // Hides any error left from an earlier opening and puts keyboard focus in the input.
        errorGrp.SetActive(false);
        EventSystem.current.SetSelectedGameObject(nameIpt.gameObject);
        return base.ProcessOpen(parameters);
    }

    private void CustomClose()
    {
        CloseSelf();
    }

    protected override void Update()
    {
        base.Update();
        if (Input.GetKeyUp(KeyCode.Return))
        {
            RunSubmit();
        }
    }

    private void RunSubmit()
    {
        // On failure the window stays open with the message, so the user can edit and retry.
        if (TrySubmit(out string resultStr))
        {
            CustomClose();
        }
        else
        {
            errorGrp.gameObject.SetActive(true);
            errorLbl.text = resultStr;
        }
    }

    public void ClickOK()
    {
        RunSubmit();
    }

    public void ClickSkip()
    {
        CustomClose();
    }

    public void ClickClose()
    {
        CustomClose();
    }
}
