/*
 * Shows one message request at a time. OnOpen fills in the text and shows the buttons whose
 * results the request lists. A click closes the box and then runs the request's action for that
 * result. IsMessageBoxEnabled is true from OnOpen until OnClose.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The message box: the text and one button per result of the request. The close button is
/// always shown, so a box without buttons can still be dismissed.
/// </summary>
public class SystemBoxView : BaseMessageBoxView
{
    [SerializeField] private GameObject root;
    [SerializeField] private TextMeshProUGUI messageText;

    [SerializeField] private Button okButton;
    [SerializeField] private Button yesButton;
    [SerializeField] private Button noButton;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button continueButton;
    [SerializeField] private Button exitButton;
    [SerializeField] private Button openInFinderButton;

    public static bool IsMessageBoxEnabled { get; private set; }

    private BaseMessageRequest _currentRequest;

    private void Awake()
    {
        // Maps each result to its button so OnOpen can walk them all; the box starts hidden.
        ButtonMap[MessageResult.Ok] = okButton;
        ButtonMap[MessageResult.Yes] = yesButton;
        ButtonMap[MessageResult.No] = noButton;
        ButtonMap[MessageResult.Close] = closeButton;
        ButtonMap[MessageResult.Continue] = continueButton;
        ButtonMap[MessageResult.Exit] = exitButton;
        ButtonMap[MessageResult.OpenInFinder] = openInFinderButton;
        root.SetActive(false);
    }

    protected override void OnOpen(BaseMessageRequest request)
    {
        _currentRequest = request;
        IsMessageBoxEnabled = true;
        root.SetActive(true);
        messageText.text = request.Text;

        foreach (KeyValuePair<MessageResult, Button> pair in ButtonMap)
        {
            var result = pair.Key;
            // Listeners are cleared before one is added, so reopening the box does not run an
            // action twice.
            pair.Value.onClick.RemoveAllListeners();
            pair.Value.gameObject.SetActive(result == MessageResult.Close || request.ButtonResults.Contains(result));
            pair.Value.onClick.AddListener(() => OnButtonClick(result));
        }
    }

    private void OnButtonClick(MessageResult result)
    {
        // Taken before Close so the action still has its request; OnClose sets _currentRequest to
        // null.
        var request = _currentRequest;
        Close();
        request?.ExecuteResult(result);
    }

    protected override void OnClose()
    {
        _currentRequest = null;
        IsMessageBoxEnabled = false;
        root.SetActive(false);
    }
}
