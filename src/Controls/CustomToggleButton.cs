/*
 * Click-driven on/off switch that animates a Slider on the same object. A click flips the target
 * between 0 and 1 and raises ValueChanged, while Update eases the slider toward that target each
 * frame.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Controls
{
    public class CustomToggleButton : MonoBehaviour, IPointerClickHandler
    {
        public bool Value => _targetValue > 0;

        public event Action<bool> ValueChanged;

        private Slider _slider;

        private float _currentValue;
        private float _targetValue;

        private void Start()
        {
            _slider = gameObject.GetComponent<Slider>();
        }

        private void Update()
        {
            // Closes 10×deltaTime of the gap each frame, about 17% per frame at 60 fps.
            _currentValue = Mathf.Lerp(_currentValue, _targetValue, Time.deltaTime * 10f);
            _slider.value = _currentValue;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Value) _targetValue = 0;
            else _targetValue = 1;

            this.ValueChanged?.Invoke(Value);
        }

        /// <summary>
        /// Changes only the target and raises no event; the slider still animates to it.
        /// </summary>
        public void SetValueWithoutNotify(bool val) => _targetValue = val ? 1 : 0;
    }
}
