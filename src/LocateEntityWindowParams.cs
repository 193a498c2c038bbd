/*
 * Window parameters type with no members of its own.
 */
using UnityEngine;
using MiroRix.UI;
using UnityEngine.UI;
using TMPro;

public class LocateEntityWindowParams : WindowParams
{
	
}
