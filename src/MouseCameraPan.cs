/*
 * Pans the main camera by dragging with the right mouse button. The cursor is projected onto the
 * plane y = 0, and the camera moves by the gap between the previous and current ground points.
 */
using UnityEngine;

public class MouseCameraPan : BaseMonoBehaviour {

  public float MouseSensitivity = 1f;
  Vector3 _previousWorldPosition;
  Camera _mainCamera;
  Plane _groundPlane;
  Vector3 _movement;

  void Start()
  {
      _mainCamera = Camera.main;
      _groundPlane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
  }

  void Update()
  {
    if (Input.GetMouseButtonDown(1))
    {
        _previousWorldPosition = GroundPlanePoint(Input.mousePosition);
    }

    if (Input.GetMouseButton(1))
    {
        // Example: previous (10,0,4), now (12,0,4) gives (-2,0,0), so the camera moves against the
        // drag and the ground follows the cursor.
        _movement = _previousWorldPosition - GroundPlanePoint(Input.mousePosition);
        _mainCamera.transform.Translate(_movement.x * MouseSensitivity, 0, _movement.z * MouseSensitivity, Space.World);
        // Sampled again after the move, because the camera shift changes where the cursor's ray
        // hits the ground.
        _previousWorldPosition = GroundPlanePoint(Input.mousePosition);
    }
}

Vector3 GroundPlanePoint(Vector2 screenPoint)
{
    var ray = _mainCamera.ScreenPointToRay(screenPoint);
    float distance;
    if (_groundPlane.Raycast(ray, out distance))
    {
        return ray.GetPoint(distance);
    }
    // A ray that is parallel to the plane or points away from it yields the origin.
    return Vector3.zero;
}
}
