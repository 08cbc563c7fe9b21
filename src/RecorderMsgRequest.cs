using System;

/// <summary>
/// The box that reports a finished recording, with a button that opens the videos folder.
/// </summary>
public class RecorderMsgRequest : SystemMsgRequest
{
    public RecorderMsgRequest(string text, MessageType messageType) : base(text, messageType)
    {
    }

    public RecorderMsgRequest OpenInFinder(Action action) => (RecorderMsgRequest)AddButton(MessageResult.OpenInFinder, action);

    public new RecorderMsgRequest Close(Action action) => (RecorderMsgRequest)AddButton(MessageResult.Close, action);
}
