using UnityEngine;

public class DontDestroyScript : MonoBehaviour
{
    private static bool _created;
    
    private void Awake()
    {
        // Only the first instance ever reaching Awake is kept alive; later copies stay scene-bound
        // and are unloaded with their scene.
        if (_created)
        {
            return;
        }

        DontDestroyOnLoad(gameObject);
        _created = true;
    }
}
