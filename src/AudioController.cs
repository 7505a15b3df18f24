/*
 * Keeps this component's object alive across scene loads; Update does nothing.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    void Start()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        
    }
}
