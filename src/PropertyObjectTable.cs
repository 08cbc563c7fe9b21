/*
 * sqlite-net row holding display, animation, movement and rotation settings for an owner
 * identified by OwnerId and OwnerType. Clone duplicates a row in memory. MigrateProperties copies
 * every setting from another row into this one while keeping this row's Id.
 */
using SQLite;

public class PropertyObjectTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    /// <summary>
    /// Only OwnerId is indexed: the index narrows rows by id, and OwnerType is then checked row by
    /// row.
    /// </summary>
    [Indexed] public int OwnerId { get; set; }
    public string OwnerType { get; set; }
    public bool  IsIconOn { get; set; }
    public float NameSize { get; set; }
    public float ImageSize { get; set; }
    public float Scale { get; set; }
    public bool  AnimationEnabled { get; set; }
    public float AnimationSpeed { get; set; }
    public bool  AnimationRandomStart { get; set; }
    public bool  LevitationEnabled { get; set; }
    public float LevitationFrequency { get; set; }
    public float LevitationAmplitude { get; set; }
    public bool  FacingToViewerFlag { get; set; }
    public bool  Autoscale { get; set; }
    public bool  Clockwise { get; set; }
    public bool  Beldashka { get; set; }
    public int   FlagList { get; set; }
    public float Opacity { get; set; }
    public float YDeg { get; set; }
    public float Height { get; set; }
    public float ObjectSize { get; set; }
    public bool  HMovementIsArcPath { get; set; }
    public float HMovementSpeed { get; set; }
    public bool  HMovementKeepAboveGround { get; set; }
    public bool  HMovementOnlyInsideSea { get; set; }
    public bool  HMovementAvoidLargeTerrainElevations { get; set; }
    public bool  VMovementIsUp { get; set; }
    public float VMovementSpeed { get; set; }
    public float RotationSpeed { get; set; }
    public float RotationXDeg { get; set; }
    public float RotationZDeg { get; set; }
    /// <summary>
    /// Defaults to 1 on instances built with new. The other numeric settings start at 0 and the
    /// bools at false.
    /// </summary>
    public float OperatorSize {  get; set; } = 1f;
    public int   SortOrder { get; set; }
    /// <summary>
    /// SearchPattern and Alias have no default, so they are null on a new instance.
    /// </summary>
    public string SearchPattern { get; set; }
    public string Alias { get; set; }
    /// <summary>
    /// Member-wise copy that keeps Id and OwnerId. Every member is a value type or a string, so
    /// editing the copy never alters the original.
    /// </summary>
    public PropertyObjectTable Clone() => (PropertyObjectTable)MemberwiseClone();

    /// <summary>
    /// Copies every property except Id, including OwnerId and OwnerType, so this row ends up
    /// attached to the source's owner. A null source changes nothing. A newly added property only
    /// migrates once it is listed here.
    /// </summary>
    public void MigrateProperties(PropertyObjectTable from)
    {
        if (from == null) return;
        
        OwnerId                          = from.OwnerId;
        OwnerType                        = from.OwnerType;
        IsIconOn                          = from.IsIconOn;
        NameSize                          = from.NameSize;
        ImageSize                         = from.ImageSize;
        Scale                             = from.Scale;
        AnimationEnabled                   = from.AnimationEnabled;
        AnimationSpeed                     = from.AnimationSpeed;
        AnimationRandomStart               = from.AnimationRandomStart;
        LevitationEnabled                  = from.LevitationEnabled;
        LevitationFrequency                = from.LevitationFrequency;
        LevitationAmplitude                = from.LevitationAmplitude;
        FacingToViewerFlag                 = from.FacingToViewerFlag;
        Autoscale                          = from.Autoscale;
        Clockwise                          = from.Clockwise;
        Beldashka                          = from.Beldashka;
        FlagList                           = from.FlagList;
        Opacity                            = from.Opacity;
        YDeg                               = from.YDeg;
        Height                             = from.Height;
        ObjectSize                         = from.ObjectSize;
        HMovementIsArcPath                 = from.HMovementIsArcPath;
        HMovementSpeed                     = from.HMovementSpeed;
        HMovementKeepAboveGround           = from.HMovementKeepAboveGround;
        HMovementOnlyInsideSea             = from.HMovementOnlyInsideSea;
        HMovementAvoidLargeTerrainElevations = from.HMovementAvoidLargeTerrainElevations;
        VMovementIsUp                      = from.VMovementIsUp;
        VMovementSpeed                     = from.VMovementSpeed;
        RotationSpeed                      = from.RotationSpeed;
        RotationXDeg                       = from.RotationXDeg;
        RotationZDeg                       = from.RotationZDeg;
		OperatorSize					    = from.OperatorSize;
        SortOrder                          = from.SortOrder;
        SearchPattern                      = from.SearchPattern;
        Alias                              = from.Alias;
    }
}
