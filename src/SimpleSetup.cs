/*
 * MonoBehaviour subclass with no members of its own.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class SimpleSetup : BaseMonoBehaviour
{
}
