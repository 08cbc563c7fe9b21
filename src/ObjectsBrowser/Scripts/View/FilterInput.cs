/*
 * Caches the TMP_InputField on this GameObject in Awake; GetInputField returns null before then.
 */
using TMPro;
using UnityEngine;

namespace ObjectsBrowser.Scripts.View
{
    public class FilterInput : MonoBehaviour
    {
        private TMP_InputField _inputField; 

        void Awake()
        {
            _inputField  = GetComponent<TMP_InputField>();
        }

        public TMP_InputField GetInputField()
        {
            return _inputField;
        }
    }
}
