/*
 * Base for message-box views. Subclasses fill ButtonMap with result-to-button pairs. Open and
 * Close set IsEnabled before calling the subclass's OnOpen or OnClose hook, so the flag is already
 * updated when the hook runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseMessageBoxView : MonoBehaviour
{
    public Dictionary<MessageResult, Button> ButtonMap = new Dictionary<MessageResult, Button>();

    public bool IsEnabled { get; private set; }

    /// <summary>
    /// 获取当前激活的按钮类型列表
    /// </summary>
    public List<MessageResult> GetActiveButtons()
    {
        var result = new List<MessageResult>();
        foreach (var kvp in ButtonMap)
        {
            // Only the button's own active flag is read, so a button counts as active even while a
            // parent object is hidden.
            if (kvp.Value.gameObject.activeSelf)
            {
                result.Add(kvp.Key);
            }
        }

        return result;
    }

    /// <summary>
    /// 打开弹窗
    /// </summary>
    public void Open(BaseMessageRequest request)
    {
        IsEnabled = true;
        OnOpen(request);
    }

    /// <summary>
    /// 关闭弹窗
    /// </summary>
    public void Close()
    {
        IsEnabled = false;
        OnClose();
    }

    protected abstract void OnOpen(BaseMessageRequest request);
    protected abstract void OnClose();
}
