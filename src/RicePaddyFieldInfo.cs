/*
 * Derives from AnimalFieldInfo, and its load hook is empty, so it registers nothing.
 */
using UnityEngine;

public class RicePaddyFieldInfo : AnimalFieldInfo
{
  //---DATABASE---
  [RuntimeInitializeOnLoadMethod]
  static void OnInit(){
  }
  //---END-DATABASE---
}
