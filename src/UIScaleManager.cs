/*
 * Keeps one global UI scale value t in [0,1] and applies it to the font size, layout spacing and
 * local scale of each registered element. The first instance to wake becomes the singleton, reads
 * t from the saved settings and registers every UIScaleGroup it finds, then does the same after
 * each scene load. Each element's original value is recorded once, when it is first seen, and
 * every later scale is computed from that original, so repeated changes never compound.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIScaleManager : MonoBehaviour
{
    public static UIScaleManager Instance => _instance;
    public float CurrentT => currentT;

    [Header("Settings")]
    [SerializeField] private float minScale = 0.5f;
    [SerializeField] private float maxScale = 1f;

    private readonly List<UIScaleGroup> groups = new List<UIScaleGroup>();
    /// <summary>
    /// Original values keyed by element; entries remain after their element is destroyed and are
    /// then skipped by the null checks.
    /// </summary>
    private readonly Dictionary<TextMeshProUGUI, float> originalFontSizes = new Dictionary<TextMeshProUGUI, float>();
    private readonly Dictionary<HorizontalOrVerticalLayoutGroup, float> originalSpacings = new Dictionary<HorizontalOrVerticalLayoutGroup, float>();
    private readonly Dictionary<RectTransform, Vector3> originalScales = new Dictionary<RectTransform, Vector3>();

    private static UIScaleManager _instance;
    private float currentT = 1f;

    private void Awake()
    {
        // A second manager destroys its own game object and returns before it subscribes or
        // registers anything.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;

        float savedUIScale = Shared.UserHolder.UserSettings.UIScale;

        // InverseLerp over 0..1 clamps the saved value into [0,1]: 1.4 gives 1 and -0.2 gives 0.
        currentT = Mathf.InverseLerp(0f, 1f, savedUIScale);

        FindAndRegisterAllGroups();
        ApplyScaleToAll();

        // OnDestroy removes this handler again.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        FindAndRegisterAllGroups();
        ApplyScaleToAll();
    }

    private void FindAndRegisterAllGroups()
    {
        // The true argument includes inactive objects, so hidden panels are already scaled when
        // they appear.
        var allGroups = FindObjectsOfType<UIScaleGroup>(true);

        foreach (var group in allGroups)
        {
            if (!groups.Contains(group))
            {
                RegisterGroup(group);
            }
        }
    }

    private List<T> FindAllComponentsInScene<T>(bool includeInactive = true) where T : Component
    {
        var results = new List<T>();
        // Searches only the active scene's root objects and their children, including inactive
        // ones by default.
        var currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

        var rootObjects = currentScene.GetRootGameObjects();
        foreach (var root in rootObjects)
        {
            results.AddRange(root.GetComponentsInChildren<T>(includeInactive));
        }

        return results;
    }

    private void RegisterGroup(UIScaleGroup group)
    {
        if (group == null || groups.Contains(group)) return;
        groups.Add(group);

        Debug.Log($"[UIScaleManager] Registered group: {group.name}, TMP count: {group.tmpList.Count}, Rect count: {group.rectList.Count}");

        // Предварительно сохраняем исходные параметры
        foreach (var tmp in group.tmpList)
        {
            if (tmp != null && !originalFontSizes.ContainsKey(tmp))
                originalFontSizes[tmp] = tmp.fontSize;
        }

        // Only a layout group on the group's own object is tracked, not layout groups on its
        // children.
        var layout = group.GetComponent<HorizontalOrVerticalLayoutGroup>();
        if (layout != null && !originalSpacings.ContainsKey(layout))
            originalSpacings[layout] = layout.spacing;

        foreach (var rect in group.rectList)
        {
            if (rect != null && !originalScales.ContainsKey(rect))
                originalScales[rect] = rect.localScale;
        }

        // Сразу применяем текущие параметры масштаба
        ApplyScaleToGroup(group);
    }

    public void SetScale(float newT)
    {
        // Input outside [0,1] is clamped, so t never leaves that range.
        newT = Mathf.Clamp01(newT);
        currentT = newT;
        ApplyScaleToAll();
    }

    private void ApplyScaleToAll()
    {
        Debug.Log($"[UIScaleManager] Applying scale, T: {currentT}, Groups: {groups.Count}");

        // Проверка TMP текстов
        foreach (var kvp in originalFontSizes)
        {
            if (kvp.Key != null)
            {
                // Font size runs from the original times minScale at t 0 up to the original at t
                // 1. With original 20, minScale 0.5 and t 0.5 the result is 15; maxScale plays no
                // part here.
                kvp.Key.fontSize = Mathf.Lerp(kvp.Value * minScale, kvp.Value, currentT);
            }
        }

        // Проверка HorizontalLayoutGroups
        foreach (var kvp in originalSpacings)
        {
            if (kvp.Key != null)
            {
                // Spacing uses a fixed lower factor of 0.5 rather than minScale, so spacing 10 at
                // t 0 becomes 5.
                kvp.Key.spacing = Mathf.Lerp(kvp.Value * 0.5f, kvp.Value, currentT);
            }
        }

        // Проверка RectTransform
        float scaleFactor = Mathf.Lerp(minScale, maxScale, currentT);
        // Rects use one factor between minScale and maxScale. With the defaults and t 0.5 the
        // factor is 0.75, so an original scale of (1,1,1) becomes (0.75,0.75,0.75).
        foreach (var kvp in originalScales)
        {
            if (kvp.Key != null)
            {
                kvp.Key.localScale = kvp.Value * scaleFactor;
            }
        }
    }

    private void ApplyScaleToGroup(UIScaleGroup group)
    {
        if (group == null) return;

        // Обработка TMP текстов
        foreach (var tmp in group.tmpList)
        {
            // Only elements already recorded are changed, and RegisterGroup records them just
            // before calling this.
            if (tmp != null && originalFontSizes.TryGetValue(tmp, out float originalSize))
            {
                tmp.fontSize = Mathf.Lerp(originalSize * minScale, originalSize, currentT);
            }
        }

        // Обработка spacing
        var layout = group.GetComponent<HorizontalOrVerticalLayoutGroup>();
        if (layout != null && originalSpacings.TryGetValue(layout, out float originalSpacing))
        {
            layout.spacing = Mathf.Lerp(originalSpacing * 0.5f, originalSpacing, currentT);
        }

        // Обработка Rect transforms
        float scaleFactor = Mathf.Lerp(minScale, maxScale, currentT);
        foreach (var rect in group.rectList)
        {
            if (rect != null && originalScales.TryGetValue(rect, out Vector3 originalScale))
            {
                rect.localScale = originalScale * scaleFactor;
            }
        }
    }

    /// <summary>
    /// An element registered directly belongs to no group here. Its original is recorded once and
    /// the current scale applies to it at once.
    /// </summary>
    public void RegisterTextElement(TextMeshProUGUI tmp)
    {
        if (tmp == null) return;

        // Сохраняем исходные параметры
        if (!originalFontSizes.ContainsKey(tmp))
        {
            originalFontSizes[tmp] = tmp.fontSize;
        }

        // Сразу применяем текущий масштаб
        tmp.fontSize = Mathf.Lerp(originalFontSizes[tmp] * minScale,
                                originalFontSizes[tmp],
                                currentT);
    }

    public void RegisterRectElement(RectTransform rect)
    {
        if (rect == null) return;

        if (!originalScales.ContainsKey(rect))
        {
            originalScales[rect] = rect.localScale;
        }

        rect.localScale = originalScales[rect] *
                        Mathf.Lerp(minScale, maxScale, currentT);
    }
}
