/*
 * Forwards ChangeFace calls to the BotFace assigned in the inspector, keeping its
 * skip-if-unchanged behaviour.
 */
using UnityEngine;

public class CaptainUnitAnimationEventHandler : BaseMonoBehaviour
{
	public BotFace botFace;
	public SkinnedMeshRenderer skinnedMeshRenderer;


	public void ChangeFace(BotFace.FaceType faceType)
	{
		botFace.ChangeFace(faceType);
	}
}
