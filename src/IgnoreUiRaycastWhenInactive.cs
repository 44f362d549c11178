using UnityEngine;

/// <summary>
/// Helper that makes raycasts in the UI ignore objects that are "set inactive".
/// </summary>
public class IgnoreUiRaycastWhenInactive : MonoBehaviour, ICanvasRaycastFilter
{
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        // Objects that are inactive themselves or under an inactive parent never receive UI
        // raycast hits.
        return this.gameObject.activeInHierarchy;
    }
}
