/*
 * Connects a slider to UIScaleManager. The slider starts at the manager's current scale, each
 * change goes to the manager and to the saved user settings, and the linked panel's width follows
 * the scale every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Shared;

public class UIScaleController : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private HorizontalPanelController resizablePanel;

    private void Start()
    {
        slider.onValueChanged.AddListener(OnSliderValueChanged);

        float startT = UIScaleManager.Instance.CurrentT;

        // Setting the value without notification means no save at start; with a range of 0.5 to
        // 1.5 and t 0.5, the slider shows 1.
        slider.SetValueWithoutNotify(Mathf.Lerp(slider.minValue, slider.maxValue, startT));

        if (resizablePanel != null)
        {
            resizablePanel.SetWidthFromScale(UIScaleManager.Instance.CurrentT);
        }
    }

    private void Update()
    {
        if (resizablePanel != null)
        {
            resizablePanel.SetWidthFromScale(UIScaleManager.Instance.CurrentT);
        }
    }

    private void OnSliderValueChanged(float value) 
    {
        // InverseLerp turns the slider value back into t in [0,1], but the raw slider value is
        // what gets saved.
        float t = Mathf.InverseLerp(slider.minValue, slider.maxValue, value);
        UIScaleManager.Instance.SetScale(t);
        UserHolder.UserSettings.UIScale = value;
        UserHolder.Save();
    }
}
