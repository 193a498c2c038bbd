/*
 * Switches a bot's face expression by moving UV offsets into a face texture atlas through a shared
 * MaterialPropertyBlock. On Awake it registers itself with a UnitRender on the same GameObject.
 * ChangeFace writes the offset for the chosen face to each colourised skinned mesh at its face
 * material slot. ChangeFaceSpecial instead targets one given renderer and slot. Both return early
 * when the face is unchanged.
 */
using Newtonsoft.Json;
using UnityEngine;
using System.Collections.Generic;

public class BotFace : BaseMonoBehaviour {

	public enum FaceType
	{
		DEFAULT,
		HAPPY,
		STRUGGLING,
		ANGRY,
		BLINK,
		SLEEPY,
		STRUGGLING_2,
		CRYING,
		EMBARRASSED,
		CONFUSED,
		SAD,
		WINK,
	}

	// this is represents the UV offset of the face material type in a tex atlas.
	private static Dictionary<FaceType, Vector2> faceDict = new Dictionary<FaceType, Vector2>(BotFaceFaceTypeComparer.instance)
	{
		{ FaceType.DEFAULT, new Vector2(0, 0) },
		{ FaceType.HAPPY, new Vector2(0.25f, 0) },
		{ FaceType.STRUGGLING, new Vector2(0.5f, 0) },
		{ FaceType.ANGRY, new Vector2(0.75f, 0) },
		{ FaceType.BLINK, new Vector2(0, -0.25f) },
		{ FaceType.SLEEPY, new Vector2(0.25f, -0.25f) },
		{ FaceType.STRUGGLING_2, new Vector2(0.5f, -0.25f) },
		{ FaceType.CRYING, new Vector2(0.75f, -0.25f) },
		{ FaceType.EMBARRASSED, new Vector2(0, -0.5f) },
		{ FaceType.CONFUSED, new Vector2(0.25f, -0.5f) },
		{ FaceType.SAD, new Vector2(0.5f, -0.5f) },
		{ FaceType.WINK, new Vector2(0.75f, -0.5f) },
	};
	private Vector2 targetPos;
	private Vector2 curPos;

	/// <summary>
	/// Defaults to DEFAULT, so a first call asking for DEFAULT changes nothing.
	/// </summary>
	private FaceType curFaceType;

	private UnitRender unitRender;

    private void Awake()
    {
		unitRender = GetComponent<UnitRender>();
		// ChangeFace relies on unitRender being set here; ChangeFaceSpecial does not use it.
		if (unitRender != null)
		{
			unitRender.SetBotFace(this);
		}
	}

	public void ChangeFace(FaceType faceType)
	{
		if (curFaceType == faceType) { return; }

		curFaceType = faceType;

		// The block is shared through EntityRender, so it is cleared first to drop values left by
		// other renders.
		EntityRender.propertyBlock.Clear();
		// Atlas cells are quarter steps with rows going down in negative Y; for example, CONFUSED
		// is column 1, row 2, which gives (0.25, -0.5).
		EntityRender.propertyBlock.SetFloat("_BotColourOffsetX", faceDict[curFaceType].x);
		EntityRender.propertyBlock.SetFloat("_BotColourOffsetY", faceDict[curFaceType].y);

		foreach (var colourisedSkinnedMesh in unitRender.skinnedColourisedMeshRenderers)
		{
			// Passing the material index limits the offset to the face slot, so the mesh's other
			// materials keep their look.
			colourisedSkinnedMesh.skinnedMeshRenderer.SetPropertyBlock(EntityRender.propertyBlock, colourisedSkinnedMesh.faceIndex);
		}
	}

	public void ChangeFaceSpecial(FaceType faceType, SkinnedMeshRenderer skinnedMeshRenderer, int materialIndex)
    {
		// Shares curFaceType with ChangeFace, so a face set by either method makes both skip that
		// same face.
		if (curFaceType == faceType) { return; }

		curFaceType = faceType;

		EntityRender.propertyBlock.Clear();
		EntityRender.propertyBlock.SetFloat("_BotColourOffsetX", faceDict[curFaceType].x);
		EntityRender.propertyBlock.SetFloat("_BotColourOffsetY", faceDict[curFaceType].y);

		skinnedMeshRenderer.SetPropertyBlock(EntityRender.propertyBlock, materialIndex);
    }

	/// <summary>
	/// Inspector context-menu entries that set a face for testing.
	/// </summary>
	[ContextMenu("Test: Default")]
	private void TestFaceDefault()
	{
		ChangeFace(FaceType.DEFAULT);
	}

	[ContextMenu("Test: Happy")]
	private void TestFaceHappy()
	{
		ChangeFace(FaceType.HAPPY);
	}

	[ContextMenu("Test: Angry")]
	private void TestFaceAngry()
	{
		ChangeFace(FaceType.ANGRY);
	}

	[ContextMenu("Test: Blink")]
	private void TestFaceBlink()
	{
		ChangeFace(FaceType.BLINK);
	}
}
