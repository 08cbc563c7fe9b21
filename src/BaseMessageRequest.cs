/*
 * Holds a message's text, type and button set, plus a map from result to callback that subclasses
 * fill. A view passes the pressed result to ExecuteResult, which runs the matching callback.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 消息请求基类
/// </summary>
public abstract class BaseMessageRequest
{
    public string Text { get; protected set; }
    public MessageType Type { get; protected set; }
    public MessageButtons Buttons { get; protected set; }

    public List<MessageResult> ButtonResults { get; protected set; }

    protected Dictionary<MessageResult, Action> _actions = new Dictionary<MessageResult, Action>();

    protected BaseMessageRequest(string text, MessageType type)
    {
        Text = text;
        Type = type;
        ButtonResults = new List<MessageResult>();
        // Requests start as Custom with an empty ButtonResults list.
        Buttons = MessageButtons.Custom;
    }

    /// <summary>
    /// 获取操作字典
    /// </summary>
    public Dictionary<MessageResult, Action> GetActions() => _actions;

    /// <summary>
    /// 获取特定按钮的操作
    /// </summary>
    public virtual void ExecuteResult(MessageResult result)
    {
        // A result with no entry, or one mapped to null, does nothing.
        if (_actions.TryGetValue(result, out var action))
            action?.Invoke();
    }
}
