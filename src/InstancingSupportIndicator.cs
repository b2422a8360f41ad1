using UnityEngine;

public class InstancingSupportIndicator : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // GameObject "InstancingNotSupportedPic" should be removed if instancing is supported
        if (SystemInfo.supportsInstancing)
        {
            // This destroys the whole GameObject, so the indicator remains only where instancing
            // is unsupported.
            Destroy(gameObject);
        }
    }
}
