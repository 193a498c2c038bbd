/*
 * UnitRender subtype that only adds an Animator field for assignment.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class CaptainUnitRender : UnitRender
{
	public Animator animator;
}
