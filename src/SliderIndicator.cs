/*
 * Every frame, writes the value of the Slider on the same object, rounded to an integer, into a
 * text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderIndicator : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI indicatorTmp;

    private Slider _slider;

    private void Awake()
    {
        _slider = GetComponent<Slider>();
    }

    private void Update()
    {
        indicatorTmp.text = Mathf.RoundToInt(_slider.value).ToString();
    }
}
