/*
 * Declares a Unity component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace ObjectsBrowser.Scripts.View
{
    public class ContentView : MonoBehaviour
    {
        
    }
}
