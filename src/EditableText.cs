/*
 * Swaps a label for an input field to allow in-place renaming. StartEditing hides the label and
 * focuses the input. When editing ends, the new text is written to both controls, OnNameChanged
 * fires, and the static IsEditing flag is cleared. Clicks are timed to raise OnDoubleClick, and
 * subscribers decide what that does.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class EditableText : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private TMP_Text displayText;
    [SerializeField] private TMP_InputField inputField;

    /// <summary>
    /// Static, so the flag is shared by all instances and set while any one of them is editing.
    /// </summary>
    public static bool IsEditing = false;
    
    public event Action<string> OnNameChanged;
    public event Action OnDoubleClick;

    private float _firstClickTime = 0f;
    private bool _isFirstClick = true;
    
    private const float DoubleClickThreshold = 0.25f;
    /// <summary>
    /// A second click counts only if it comes 0.25 to 1 second after the first; clicks at 2.0 and
    /// 2.4 fire, while 2.0 and 2.1 restart timing from 2.1.
    /// </summary>
    private const float DoubleClickUpperThreshold = 1f;

    void Awake()
    {
        inputField.gameObject.SetActive(false);
        inputField.onEndEdit.AddListener(HandleEndEdit);
    }
    
    public string GetCurrentText()
    {
        return displayText.text;
    }
    
    public void StartEditing(string initialText = null)
    {
        IsEditing = true;
        displayText.gameObject.SetActive(false);
        inputField.gameObject.SetActive(true);
        // A null argument starts the input from the current label text.
        inputField.text = initialText ?? displayText.text;
        inputField.Select();
        inputField.ActivateInputField();
    }

    public void SetText(string text)
    {
        displayText.text = text;
        inputField.text = text;
    }

    private void HandleEndEdit(string newText)
    {
        displayText.gameObject.SetActive(true);
        inputField.gameObject.SetActive(false);
        
        // The text is stored before the event fires, so handlers that call GetCurrentText see the
        // new value.
        SetText(newText);
        OnNameChanged?.Invoke(newText);
        IsEditing = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        float currentTime = Time.time;

        if (_isFirstClick)
        {
            _firstClickTime = currentTime;
            _isFirstClick = false;
        }
        else
        {
            float timeDifference = currentTime - _firstClickTime;
            
            if (timeDifference >= DoubleClickThreshold && timeDifference <= DoubleClickUpperThreshold)
            {
                // After a double click, the next click starts a fresh pair.
                _isFirstClick = true;
                OnDoubleClick?.Invoke();
            }
            else
            {
                _firstClickTime = currentTime;
            }
        }
    }
}
