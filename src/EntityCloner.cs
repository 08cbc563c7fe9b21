/*
 * Deep-copies a list of clip entities into new contexts built through the MVC builders, choosing
 * by concrete type: placemarks, tracks, or plain and 3D objects. Each copy gets new table rows
 * with Id 0 and copied values, with image bytes duplicated rather than shared. Selected flags are
 * copied from the source context. Any other context type throws NotSupportedException, which
 * aborts the whole Clone call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MVC.Models.Builders;

public class EntityCloner
{
    /// <summary>
    /// There is one builder per entity kind, and each is reused for every clone made by this
    /// instance.
    /// </summary>
    private readonly PointTableBuilder _pointBuilder = new PointTableBuilder();
    private readonly PlacemarkContextBuilder _placemarkBuilder = new PlacemarkContextBuilder();
    private readonly TrackContextBuilder _trackBuilder = new TrackContextBuilder();
    private readonly ObjectContextBuilder _objectBuilder = new ObjectContextBuilder();
    private readonly Object3DContextBuilder _object3DBuilder = new Object3DContextBuilder();

    /// <summary>
    /// Keeps the source order, producing one new context per element.
    /// </summary>
    public List<IEntityClipContext> Clone(List<IEntityClipContext> list) => list.Select(CloneOne).ToList();

	private IEntityClipContext CloneOne(IEntityClipContext src)
	{
        // The first matching type check wins, so a subclass of PlacemarkContext or TrackContext
        // would go through that branch.
        if (src is PlacemarkContext placemarkCtx)
            return ClonePlacemark(placemarkCtx);
        else if (src is TrackContext trackCtx)
            return CloneTrack(trackCtx);
        else if (src is ObjectContext objCtx)
            return CloneObject(objCtx);

        //PDAT не клонируем
        throw new NotSupportedException("Clone not supported for type: " + src.GetType().Name);
	}

    private PlacemarkContext ClonePlacemark(PlacemarkContext src)
    {
        var objectTable = src.Table;
        var propObject = src.PropertyObjectTable;

        // Id is reset to 0 instead of being copied. The other columns are carried over as they
        // are, including EventTableId and Order.
        var newTable = new ObjectTable
        {
            Id = 0,
            EventTableId = objectTable.EventTableId,
            Order = objectTable.Order,
            Name = objectTable.Name,
            Latitude = objectTable.Latitude,
            Longitude = objectTable.Longitude,
            Altitude = objectTable.Altitude,
            ImageUrl = objectTable.ImageUrl,
            ImageData = objectTable.ImageData != null ? (byte[])objectTable.ImageData.Clone() : null,
            ObjectType = objectTable.ObjectType,
            AssetBundleName = objectTable.AssetBundleName,
            PrefabId = objectTable.PrefabId
        };

        // When the source has no property row, each field falls back to the literal after ??, such
        // as Scale 1, Opacity 1, and FacingToViewerFlag and Autoscale true. OwnerType then becomes
        // null.
        var newProp = new PropertyObjectTable
        {
            Id = 0,
            OwnerId = propObject?.OwnerId ?? 0,
            OwnerType = propObject?.OwnerType,
            NameSize = propObject?.NameSize ?? 1,   //1-default
            ImageSize = propObject?.ImageSize ?? 1, //1-default
            Scale = propObject?.Scale ?? 1,         //1-default
            AnimationEnabled = propObject?.AnimationEnabled ?? false,
            AnimationSpeed = propObject?.AnimationSpeed ?? 1,
            AnimationRandomStart = propObject?.AnimationRandomStart ?? false,
            LevitationEnabled = propObject?.LevitationEnabled ?? false,
            LevitationFrequency = propObject?.LevitationFrequency ?? 0,
            LevitationAmplitude = propObject?.LevitationAmplitude ?? 0,
            FacingToViewerFlag = propObject?.FacingToViewerFlag ?? true,
            Autoscale = propObject?.Autoscale ?? true,
            Clockwise = propObject?.Clockwise ?? false,
            Beldashka = propObject?.Beldashka ?? false,
            FlagList = propObject?.FlagList ?? 0,
            Opacity = propObject?.Opacity ?? 1,
            YDeg = propObject?.YDeg ?? 0,
            Height = propObject?.Height ?? 0,
            ObjectSize = propObject?.ObjectSize ?? 1,
            HMovementIsArcPath = propObject?.HMovementIsArcPath ?? false,
            HMovementSpeed = propObject?.HMovementSpeed ?? 0,
            HMovementKeepAboveGround = propObject?.HMovementKeepAboveGround ?? false,
            HMovementOnlyInsideSea = propObject?.HMovementOnlyInsideSea ?? false,
            HMovementAvoidLargeTerrainElevations = propObject?.HMovementAvoidLargeTerrainElevations ?? false,
            VMovementIsUp = propObject?.VMovementIsUp ?? false,
            VMovementSpeed = propObject?.VMovementSpeed ?? 0,
            RotationSpeed = propObject?.RotationSpeed ?? 0,
            RotationXDeg = propObject?.RotationXDeg ?? 0,
            RotationZDeg = propObject?.RotationZDeg ?? 0
        };

        // The builder assembles the context from the two new rows. Visibility, privacy, clip
        // ownership and segment type live on the context, so they are copied afterwards.
        var newCtx = _placemarkBuilder.Build(newTable, newProp);
        newCtx.IsVisible = src.IsVisible;
        newCtx.IsPrivate = src.IsPrivate;
        newCtx.IsClipOwner = src.IsClipOwner;
        newCtx.SegmentType = src.SegmentType;

        return newCtx;
    }

    /// <summary>
    /// Mirrors ClonePlacemark, except that the property row leaves NameSize and ImageSize at their
    /// type defaults and the builder is chosen by PrefabId.
    /// </summary>
    private ObjectContext CloneObject(ObjectContext src)
    {
        var objectTable = src.Table;
        var propObject = src.PropertyObjectTable;

        var newTable = new ObjectTable
        {
            Id = 0,
            EventTableId = objectTable.EventTableId,
            Order = objectTable.Order,
            AssetBundleName = objectTable.AssetBundleName,
            Name = objectTable.Name,
            Latitude = objectTable.Latitude,
            Longitude = objectTable.Longitude,
            Altitude = objectTable.Altitude,
            ImageUrl = objectTable.ImageUrl,
            ImageData = objectTable.ImageData != null ? (byte[])objectTable.ImageData.Clone() : null,
            ObjectType = objectTable.ObjectType,
            PrefabId = objectTable.PrefabId
        };

		var newProp = new PropertyObjectTable
		{
			Id = 0,
			OwnerId = propObject?.OwnerId ?? 0,
			OwnerType = propObject?.OwnerType,
			Scale = propObject?.Scale ?? 1,         //1-default
			AnimationEnabled = propObject?.AnimationEnabled ?? false,
			AnimationSpeed = propObject?.AnimationSpeed ?? 1,
			AnimationRandomStart = propObject?.AnimationRandomStart ?? false,
			LevitationEnabled = propObject?.LevitationEnabled ?? false,
			LevitationFrequency = propObject?.LevitationFrequency ?? 0,
			LevitationAmplitude = propObject?.LevitationAmplitude ?? 0,
			FacingToViewerFlag = propObject?.FacingToViewerFlag ?? true,
			Autoscale = propObject?.Autoscale ?? true,
			Clockwise = propObject?.Clockwise ?? false,
			Beldashka = propObject?.Beldashka ?? false,
			FlagList = propObject?.FlagList ?? 0,
			Opacity = propObject?.Opacity ?? 1,
			YDeg = propObject?.YDeg ?? 0,
			Height = propObject?.Height ?? 0,
			ObjectSize = propObject?.ObjectSize ?? 1,
			HMovementIsArcPath = propObject?.HMovementIsArcPath ?? false,
			HMovementSpeed = propObject?.HMovementSpeed ?? 0,
			HMovementKeepAboveGround = propObject?.HMovementKeepAboveGround ?? false,
			HMovementOnlyInsideSea = propObject?.HMovementOnlyInsideSea ?? false,
			HMovementAvoidLargeTerrainElevations = propObject?.HMovementAvoidLargeTerrainElevations ?? false,
			VMovementIsUp = propObject?.VMovementIsUp ?? false,
			VMovementSpeed = propObject?.VMovementSpeed ?? 0,
			RotationSpeed = propObject?.RotationSpeed ?? 0,
			RotationXDeg = propObject?.RotationXDeg ?? 0,
			RotationZDeg = propObject?.RotationZDeg ?? 0
		};

        ObjectContext newCtx;
        // A null PrefabId builds through ObjectContextBuilder, and any other PrefabId builds
        // through Object3DContextBuilder. Either result is held as an ObjectContext.
        if (newTable.PrefabId == null)
            newCtx = _objectBuilder.Build(newTable, newProp);
        else
            newCtx = _object3DBuilder.Build(newTable, newProp);

        newCtx.IsVisible = src.IsVisible;
		newCtx.IsPrivate = src.IsPrivate;
		newCtx.IsClipOwner = src.IsClipOwner;
		newCtx.SegmentType = src.SegmentType;

		return newCtx;
	}

    /// <summary>
    /// Copies the track row with Id 0 and rebuilds its point rows from the source points. Only
    /// IsVisible and IsActiveInClip are carried onto the new context.
    /// </summary>
    private TrackContext CloneTrack(TrackContext src)
    {
        var trackTableSrc = src.Table;
		var newTable = new TrackTable
		{
            Id = 0,
            EventTableId = trackTableSrc.EventTableId,
            Name = trackTableSrc.Name,
            Type = trackTableSrc.Type,
            Distance = trackTableSrc.Distance,
            IsActive = trackTableSrc.IsActive,
            Order = trackTableSrc.Order
		};

        // The point rows come from PointTableBuilder rather than being copied field by field here.
        var newPointsTables = _pointBuilder.Build(src.Points);

        var newCtx = _trackBuilder.Build(newTable, newPointsTables);
        newCtx.IsVisible = src.IsVisible;
        newCtx.IsActiveInClip = src.IsActiveInClip;

		return newCtx;
	}
}
