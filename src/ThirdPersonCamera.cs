/*
 * Moves the main camera around a target for the local player only. Holding the middle mouse button
 * changes yaw and pitch, and the scroll wheel changes distance. Each LateUpdate places the camera
 * behind the target along that rotation.
 */
using UnityEngine;
using Mirror;

public class ThirdPersonCamera : NetworkBehaviour
{
    public Transform target;
    public float distance = 5f;
    public float minDistance = 2f;
    public float maxDistance = 10f;

    public float xSpeed = 120f;
    public float ySpeed = 80f;

    public float yMinLimit = 15f;
    public float yMaxLimit = 60f;

    private float x = 0f;
    private float y = 0f;

    void Start()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        if (target == null)
        {
            target = this.transform;
        }

        Vector3 angles = this.transform.eulerAngles;
        x = angles.y;  // starting yaw
        y = angles.x;  // starting pitch
    }

    void LateUpdate()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        if (target == null)
        {
            return;
        }

        if (Input.GetMouseButton(2))
        {
            // Orbit horizontally and vertically using Mouse X and Mouse Y axes
            x += Input.GetAxis("Mouse X") * xSpeed * Time.deltaTime;
            y -= Input.GetAxis("Mouse Y") * ySpeed * Time.deltaTime;
            // Pitch is clamped only while dragging, so a starting pitch taken from Start outside
            // 15..60 stays until the first drag.
            y = ClampAngle(y, yMinLimit, yMaxLimit);
        }

        // Zoom with scroll wheel — threshold prevents tiny jitters
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (Mathf.Abs(scroll) > 0.01f)
        {
            // Each scroll unit moves the camera 5 units; for example scroll 0.1 at distance 5
            // gives 4.5, kept within 2..10.
            distance = Mathf.Clamp(distance - scroll * 5f, minDistance, maxDistance);
        }

        // Calculate rotation and position once
        Quaternion rotation = Quaternion.Euler(y, x, 0);
        Vector3 negDistance = new Vector3(0.0f, 0.0f, -distance);

        // Rotating (0,0,-distance) puts the camera distance units behind the target along its view
        // direction, so it faces the target.
        Vector3 position = rotation * negDistance + target.position;

        // Apply rotation and position
        Camera.main.transform.rotation = rotation;
        Camera.main.transform.position = position;
    }

    float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360f)
            angle += 360f;
        if (angle > 360f)
            angle -= 360f;
        return Mathf.Clamp(angle, min, max);
    }

}
