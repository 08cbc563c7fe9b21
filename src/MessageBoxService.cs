using UnityEngine;

/// <summary>
/// Shows a request in the message box view of the current scene.
/// </summary>
public class MessageBoxService
{
    public static MessageBoxService Instance { get; } = new MessageBoxService();

    public void Show(BaseMessageRequest request)
    {
        Debug.Log($"[MessageBox] {request.Type}: {request.Text}");
        BaseMessageBoxView view = request is LoginMsgRequest
            ? Object.FindObjectOfType<LoginBoxView>(true)
            : Object.FindObjectOfType<SystemBoxView>(true);
        if (view == null)
        {
            Debug.LogWarning("[MessageBox] No message box view in the scene");
            return;
        }
        view.Open(request);
    }
}
