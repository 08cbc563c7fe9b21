using UnityEngine;

/// <summary>
/// Короткий «пульс» с плавным наростом и плавным спадом,
/// затем пауза без пульса.
/// </summary>
public class CursorPulse : MonoBehaviour
{
    // Длительность одного цикла пульса (рост + спад), сек.
    [SerializeField]
    private float pulseDuration = 0.4f;

    // Пауза между циклами пульса, сек.
    [SerializeField]
    private float pauseBetweenCycles = 0.3f;

    // Множитель максимального масштаба относительно базового
    [SerializeField]
    private float scaleMultiplier = 1.2f;

    // Базовый масштаб объекта
    [SerializeField]
    private float baseScale = 1f;

    private float _cycleLength;

    private void Awake()
    {
        // Общая длина: пульс + пауза
        _cycleLength = pulseDuration + pauseBetweenCycles;
    }

    private void Update()
    {
        // Локальное время в цикле [0 .. cycleLength)
        float t = Time.time % _cycleLength;
        float heartbeat;

        // 1) Фаза пульса: от 0 до pulseDuration
        if (t < pulseDuration)
        {
            // половина длительности на рост, половина на спад
            float half = pulseDuration * 0.5f;

            if (t < half)
            {
                // нарастание от 0 до 1
                heartbeat = Mathf.Lerp(0f, 1f, t / half);
            }
            else
            {
                // спад от 1 до 0
                heartbeat = Mathf.Lerp(1f, 0f, (t - half) / half);
            }
        }
        else
        {
            // 2) Фаза паузы: пульса нет, держим базовый масштаб
            heartbeat = 0f;
        }

        // 3) Применяем масштаб
        float newScale = Mathf.Lerp(baseScale, baseScale * scaleMultiplier, heartbeat);
        transform.localScale = Vector3.one * newScale;
    }
}
