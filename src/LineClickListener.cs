using UnityEngine;
using UnityEngine.EventSystems;
using PeldarenGIS.Geointerface;

[RequireComponent(typeof(LineRenderer))]
public class LineClickListener : MonoBehaviour
{
    [SerializeField]
    private Camera _camera;

    private LineRenderer _lineRenderer;
    private TrackObject _sceneTrack;

    [SerializeField,Tooltip("Максимальное расстояние от курсора до линии в пикселях")]
    private float _hitThreshold = 5f;

    // событие, на которое можно подписаться вне
    internal event System.Action OnLineClicked;

    void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        _sceneTrack = GetComponent<TrackObject>();
        if (_camera == null)
            _camera = Camera.main;
    }

    void Update()
    {
        // Игнорируем, если клик по UI
        if (EventSystem.current.IsPointerOverGameObject())
            return;

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            if (CheckRaycastHit())
            {
                Debug.Log("Line clicked: " + gameObject.name);
                OnLineClicked?.Invoke();

                if (_sceneTrack != null)
                {
                    _sceneTrack.OnPointerClick(
                        new PointerEventData(EventSystem.current));
                }
            }
        }
    }

    /// <summary>
    /// Проверяем, попали ли мы кликом в какой-либо сегмент LineRenderer в экранных координатах.
    /// </summary>
    private bool CheckRaycastHit()
    {
        if (_lineRenderer.positionCount < 2)
            return false;

        // Считаем все точки линии
        var vertexCount = _lineRenderer.positionCount;
        Vector3[] vertices = new Vector3[vertexCount];
        _lineRenderer.GetPositions(vertices);

        Vector3 mousePos = Input.mousePosition;

        // Проходим по всем сегментам линии
        for (int i = 0; i < vertices.Length - 1; i++)
        {
            // Преобразуем мировые точки в экранные
            Vector3 startScreen = _camera.WorldToScreenPoint(transform.TransformPoint(vertices[i]));
            Vector3 endScreen   = _camera.WorldToScreenPoint(transform.TransformPoint(vertices[i + 1]));

            // Пропускаем отрезки, если они за камерой
            if (startScreen.z < 0f || endScreen.z < 0f)
                continue;

            // Рассчитываем расстояние от курсора до сегмента линии
            float distance = DistancePointToSegment(
                mousePos, 
                startScreen, 
                endScreen
            );

            // Если меньше порога — считаем, что попали
            if (distance <= _hitThreshold)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Расстояние от точки P до отрезка [A,B] в 2D (экранных координатах).
    /// </summary>
    private float DistancePointToSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        // Получаем вектор AB, длину и т.д.
        Vector2 ab = b - a;
        float lenSq = ab.sqrMagnitude;
        // t — параметр проекции точки P на линию AB
        float t = Vector2.Dot(p - a, ab) / lenSq;
        t = Mathf.Clamp01(t); // ограничиваем [0..1]

        Vector2 projection = a + t * ab;
        return Vector2.Distance(p, projection);
    }
}
