using System;
using System.Collections.Generic;

/// <summary>
/// A page of the login box: its texts, the inputs typed into it and one button per fluent call.
/// </summary>
public class LoginMsgRequest : BaseMessageRequest
{
    private readonly Dictionary<string, string> _inputs = new Dictionary<string, string>();

    public string TrialText { get; }
    public string RegisterText { get; }
    public string BloggersText { get; }

    public LoginMsgRequest(string trialText, string registerText = null) : base(trialText ?? registerText, MessageType.Info)
    {
        TrialText = trialText;
        RegisterText = registerText;
    }

    public string GetInputValue(string key) => _inputs.TryGetValue(key, out var value) ? value : "";

    public void SetInputValue(string key, string value) => _inputs[key] = value;

    public LoginMsgRequest Continue(Action action) => AddButton(MessageResult.Continue, action);
    public LoginMsgRequest Website(Action action) => AddButton(MessageResult.Website, action);
    public LoginMsgRequest Close(Action action) => AddButton(MessageResult.Close, action);
    public LoginMsgRequest PaymentDone(Action action) => AddButton(MessageResult.PaymentDone, action);

    // The log-in button: the action gets the e-mail and the password typed.
    public LoginMsgRequest Login(Action<string, string> action) =>
        AddButton(MessageResult.Ok, () => action(GetInputValue("Email"), GetInputValue("Password")));

    private LoginMsgRequest AddButton(MessageResult result, Action action)
    {
        if (!ButtonResults.Contains(result))
            ButtonResults.Add(result);
        _actions[result] = action;
        return this;
    }
}
