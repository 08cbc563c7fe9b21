using System;

/// <summary>
/// A plain text box. Each fluent call adds its button, in call order, with the action it runs.
/// </summary>
public class SystemMsgRequest : BaseMessageRequest
{
    public SystemMsgRequest(string text, MessageType messageType) : base(text, messageType)
    {
    }

    public SystemMsgRequest Ok(Action action) => AddButton(MessageResult.Ok, action);
    public SystemMsgRequest Yes(Action action) => AddButton(MessageResult.Yes, action);
    public SystemMsgRequest No(Action action) => AddButton(MessageResult.No, action);
    public SystemMsgRequest Close(Action action) => AddButton(MessageResult.Close, action);
    public SystemMsgRequest Continue(Action action) => AddButton(MessageResult.Continue, action);
    public SystemMsgRequest Exit(Action action) => AddButton(MessageResult.Exit, action);

    protected SystemMsgRequest AddButton(MessageResult result, Action action)
    {
        if (!ButtonResults.Contains(result))
            ButtonResults.Add(result);
        _actions[result] = action;
        return this;
    }
}
