/*
 * Widens or narrows the timeline rect from the keyboard: Ctrl with plus, equals or keypad plus
 * moves the right edge out by _scaleValue, and Ctrl with minus moves it in. Each change
 * regenerates the ticks so they spread over the new width.
 */
using UnityEngine;

namespace MVC.Entity
{
    public class TimelineScaler : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private TimelineTicks timelineTicks;
        [SerializeField] private float _scaleValue;

        private void Update()
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.KeypadPlus))
                {
                    IncreaseRight(_scaleValue);
                    timelineTicks.GenerateTicks();
                }
                else if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
                {
                    DecreaseRight(_scaleValue);
                    timelineTicks.GenerateTicks();
                }
            }
        }

        /// <summary>
        /// Only offsetMax.x changes, so the left edge stays fixed; offsetMax is a struct copy and
        /// must be assigned back to take effect.
        /// </summary>
        public void IncreaseRight(float value)
        {
            Vector2 offsetMax = rectTransform.offsetMax;
            offsetMax.x += value;
            rectTransform.offsetMax = offsetMax;
        }

        public void DecreaseRight(float value)
        {
            Vector2 offsetMax = rectTransform.offsetMax;
            offsetMax.x -= value;
            rectTransform.offsetMax = offsetMax;
        }
    }
}
