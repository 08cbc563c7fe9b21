/*
 * Wraps a child input field and a child button: Awake finds both among its children, and OnEnable
 * makes each button press raise ResetClicked with the button's GameObject name and that input
 * field.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty
{
    public class InputWithResetView : MonoBehaviour
    {
        private TMP_InputField _inputField;
        private Button _resetButton;

        public event Action<string, TMP_InputField> ResetClicked;
        public TMP_InputField Input => _inputField;
        private void Awake()
        {
            _inputField = GetComponentInChildren<TMP_InputField>();
            _resetButton = GetComponentInChildren<Button>();
        }

        private void OnEnable()
        {
            _resetButton.onClick.AddListener(OnResetClicked);
        }

        private void OnResetClicked()
        {
            ResetClicked?.Invoke(_resetButton.name, _inputField);
        }
    }
}
