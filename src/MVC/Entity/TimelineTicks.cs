/*
 * Draws evenly spaced tick marks for a slider, one interval per whole unit of its maximum value.
 * Start builds the ticks once and then runs a coroutine that checks the slider's integer maximum
 * each frame and rebuilds on change; GenerateTicks is also called by TimelineScaler after a
 * resize. A rebuild destroys every child of the container and creates _tickCount + 1 marks across
 * its width.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.Entity
{
    public class TimelineTicks : MonoBehaviour
    {
        [SerializeField] private Slider _timelineSlider;
        [SerializeField] private RectTransform _ticksContainer;

        [SerializeField] private GameObject _tickPrefab;

        [SerializeField] private int _tickCount = 10;
        [SerializeField] private float _thickerTickMultiplier = 2f;
        [SerializeField] private float _longerTickMultiplier = 1.5f;
        private int _lastValue;

        void Start()
        {
            GenerateTicks();
            StartCoroutine(UpdateIt());
        }

        private IEnumerator UpdateIt()
        {
            while (true)
            {
                yield return null;
                if (_lastValue != (int)_timelineSlider.maxValue)
                {
                    _lastValue = (int)_timelineSlider.maxValue;
                    // The serialized tick count is overwritten here: a maximum of 12.7 casts to
                    // 12, which gives 12 intervals and 13 marks.
                    _tickCount = _lastValue;
                    GenerateTicks();
                }
            }
        }

        public void GenerateTicks()
        {
            // Очистить существующие тики
            foreach (Transform child in _ticksContainer)
            {
                Destroy(child.gameObject);
            }

            // Параметры
            float containerWidth = _ticksContainer.rect.width;

            // Создание и позиционирование тиков
            for (int i = 0; i <= _tickCount; i++)
            {
                // Позиция тика
                float normalizedPos = _tickCount > 0 ? (float)i / _tickCount : 0f;
                // With 10 intervals and a width of 500, mark 3 sits at x 150.
                float xPos = normalizedPos * containerWidth;

                // Создать тик
                GameObject tick = Instantiate(_tickPrefab, _ticksContainer);
                RectTransform tickRect = tick.GetComponent<RectTransform>();

                // Установка якоря на нижнюю границу
                tickRect.pivot = new Vector2(0.5f, 0f); // Якорь по центру тика
                tickRect.anchorMin = new Vector2(0f, 0.5f);
                tickRect.anchorMax = new Vector2(0f, 0.5f);
                tickRect.anchoredPosition = new Vector2(xPos, 0f); // Координаты по Y = 0

                // Регулировка размеров тика
                if (i % 5 == 0) // Длиннее и толще каждый 5-й тик
                {
                    // Marks at indexes 0, 5, 10 and so on are 2 px wide and reach half the
                    // container height times _longerTickMultiplier.
                    tickRect.sizeDelta = new Vector2(2, _ticksContainer.rect.height / 2 * _longerTickMultiplier);
                }
                else // Обычный тик
                {
                    tickRect.sizeDelta = new Vector2(1, _ticksContainer.rect.height / 2);
                }
            }
        }
    }
}
