using UnityEngine;

// Keeps its object turned to the main camera; the draw stage switches it off while painting.
public class Looker : MonoBehaviour
{
    void LateUpdate()
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return;
        }
        Vector3 dir = transform.position - cam.transform.position;
        if (dir.sqrMagnitude > 0)
        {
            transform.rotation = Quaternion.LookRotation(dir, cam.transform.up);
        }
    }
}
