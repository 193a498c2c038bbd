/*
 * Shows one train as a pooled row in a station's platform list. The row displays the train's name,
 * a docked or moving icon and a progress fill, and highlights them when the train's docked station
 * is this station. Hovering the icon shows a tooltip describing where the train is heading, and
 * clicking centres the camera on it. Init must run before Refresh or the hover handlers, and
 * Deactivate drops both references before the row goes back to the pool.
 */
using UnityEngine.UI;
using TMPro;

public class EntityTrainStationPlatformRowUI : AssetPoolItem
{
    public Button mainBtn;
    public TextMeshProUGUI nameLabel;
    public Image progressImg;
    public Image dockedImg;
    public Image sailingImg;

    Building trainStation;
    Train train;


    /// <summary>
    /// Stores the two references that Refresh and the tooltip handler read. Those methods
    /// dereference train with no null check, so this has to be called first.
    /// </summary>
    public void Init(Building trainStation, Train train){
        this.trainStation = trainStation;
        this.train = train;
    }

    public override void Deactivate()
    {
        trainStation = null;
        train = null;
        // The tooltip is keyed by this row, so closing it here stops a tooltip from outliving the
        // row once it returns to the pool.
        GameUI.instance.uiTooltip2UI.Deactivate(this);
        base.Deactivate();
    }

    public void Refresh(){

        nameLabel.text = train.GetName();
        // Both icons are hidden first so that only the one matching the current state ends up
        // visible.
        dockedImg.gameObject.SetActive(false);
        sailingImg.gameObject.SetActive(false);
        if(train.IsDocked()){
            dockedImg.gameObject.SetActive(true);
            // The progress bar shares the icon's tint, which is the current-station colour when
            // the train's dockedStation is this station and white otherwise.
            dockedImg.color = progressImg.color = (train.dockedStation == trainStation) ? ResourceSingleton<GameColours>.Instance.UI_PORT_BOAT_CURRENT : UnityEngine.Color.white;
        } else {
            sailingImg.gameObject.SetActive(true);
            sailingImg.color = progressImg.color = (train.dockedStation == trainStation) ? ResourceSingleton<GameColours>.Instance.UI_PORT_BOAT_CURRENT : UnityEngine.Color.white;
        }
        
        // The fill follows GetProgress directly.
        progressImg.fillAmount = train.GetProgress();
    }


    public void Click(){
        CameraManager.instance.CentreOnFloorPosition(train, 0.35f);
    }



    public void OnMouseEnterIcon()
    {

        string message = "";
        // A docked train shows the loading text. Otherwise the tooltip says whether targetStation
        // is this station or names the station it is heading to.
        if( train.IsDocked() ){
            message = "Loading & Unloading";
        } else {
            if(train.targetStation == trainStation){
                message = "Heading here";
            } else {
                message = ReusableData.FormatString("Heading to {0}", train.targetStation.GetName());
            }
        }

        GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, message);
    }

    public void OnMouseExitIcon(){
        GameUI.instance.uiTooltip2UI.Deactivate(this);
    }


}
