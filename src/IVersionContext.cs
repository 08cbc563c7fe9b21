/// <summary>
/// One saved set of parameters of a clip.
/// </summary>
public interface IVersionContext
{
    IVersionableTable Table { get; }

    /// <summary>
    /// The parameters as display text; two versions with equal Params are the same version.
    /// </summary>
    string Params { get; }

    /// <summary>
    /// An unsaved copy (Id 0) to edit; saving it adds a new version.
    /// </summary>
    IVersionContext Clone();
}
