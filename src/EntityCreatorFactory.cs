/*
 * Hands out one EntityCreator per entity type. Each creator is built on first request and reused
 * afterwards until ClearCache empties the cache, after which the next request builds a new
 * instance.
 */
using MVC.Controllers.EntityFactory;
using System;
using System.Collections.Generic;
using MVC.EntityProperty;

public class EntityCreatorFactory
{
    private readonly EntityUploadProvider _provider;
    private readonly Dictionary<ClipEntityType, EntityCreator> _cache;
    private readonly PropPanelController _propPanelController;

    public EntityCreatorFactory(EntityUploadProvider provider, PropPanelController propPanelController)
    {
        _provider = provider;
        _cache = new();
        _propPanelController = propPanelController;
    }

    public EntityCreator GetCreator(ClipEntityType entityType)
    {
        if (!_cache.TryGetValue(entityType, out var creator))
        {
            creator = GetEntityCreator(entityType);
            // An unknown type throws inside GetEntityCreator before this line, so nothing is
            // cached for it.
            _cache[entityType] = creator;
        }

        return creator;
    }

    private EntityCreator GetEntityCreator(ClipEntityType entityType)
    {
        switch (entityType)
        {
            case ClipEntityType.Placemark:
                // Only the placemark creator also receives the property panel controller.
                return new PlacemarkCreator(_provider, _propPanelController);
            case ClipEntityType.Track:
                return new TrackCreator(_provider);
            case ClipEntityType.Object3D:
                return new Object3DCreator(_provider);
        }
        
        throw new ArgumentException($"Unknown entity type: {entityType}");
    }

    public void ClearCache()
    {
        _cache.Clear();
    }
}
