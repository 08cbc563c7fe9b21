/// <summary>
/// A message whose one public field, NeedSave, carries whether a save is needed.
/// </summary>
public class NeedSaveMsg
{
    public bool NeedSave;
}
