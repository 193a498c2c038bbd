/*
 * Sets a random yaw from 0 to 360 degrees when the object starts.
 */
using UnityEngine;

public class AutoRandomRotate : MonoBehaviour
{
    private void Start( )
    {
        transform.rotation = Quaternion.Euler( new Vector3( 0, GameRender.instance.xxHash.Range( 0, 360f ), 0 ) );
    }
}
