/*
 * Poses a bot for the game-over screen. SetState shows or hides the bandages, plays the win or
 * lose clip and sets a default or sad face. SetColour applies the player colour to material 0.
 * During a win, Update switches the face to happy early in each loop and back to default near its
 * end.
 */
using UnityEngine;

public class GameOverBot : BaseMonoBehaviour {
    public SkinnedMeshRenderer skinnedMeshRenderer;
    public BotFace botFace;
    public int faceIndex;

    public Animation anim;
    public AnimationClip winClip;
    public AnimationClip loseClip;

    public GameObject[] bandageGrps;

    public void SetState(bool isWin, bool isBandaged) {
        this.isWin = isWin;
        
        foreach (var grp in bandageGrps) {
            grp.SetActive(isBandaged);
        }
        
        string animStateName;
        if (isWin) {
            animStateName = winClip.name;
        } else {
            animStateName = loseClip.name;
        }

       
        anim.Play(animStateName);
        botFace.ChangeFaceSpecial(isWin ? BotFace.FaceType.DEFAULT : BotFace.FaceType.SAD, skinnedMeshRenderer, faceIndex);
    }

    public void SetColour(PlayerColourId playerColourId) {
	    // The shared static block is cleared first, so values from earlier users do not carry
	    // over.
	    MaterialPropertyBlock propertyBlock = EntityRender.propertyBlock;
        propertyBlock.Clear();
        propertyBlock.PopulatePropertyBlockWithPlayerColour(playerColourId);
        skinnedMeshRenderer.SetPropertyBlock(propertyBlock, 0);
    }

    enum FaceState {
	    Default,
	    Happy,
    }

    private FaceState faceState;
    private bool isWin;
    private void Update() {
	    AnimationState animState = anim[anim.clip.name];
	    if (isWin) {
		    // Clip time modulo its length gives the fraction of the current loop; with a 2 s clip,
		    // time 5.2 gives 1.2/2 = 0.6. The happy face is set only in the 0.2 to 0.5 window and
		    // cleared after 0.9, so each loop toggles it once.
		    float animPercentage = animState.time % winClip.length / winClip.length;
		    if (faceState == FaceState.Default) {
			    if (animPercentage > 0.2f && animPercentage <0.5f) {
				    botFace.ChangeFaceSpecial(BotFace.FaceType.HAPPY,skinnedMeshRenderer, faceIndex);
				    faceState = FaceState.Happy;
			    }
		    } else {
			    if (animPercentage > 0.9f ) {
				    botFace.ChangeFaceSpecial(BotFace.FaceType.DEFAULT,skinnedMeshRenderer, faceIndex);
				    faceState = FaceState.Default;
			    }
		    }
	    }
    }
}
