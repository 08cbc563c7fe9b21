using System;
using System.Threading.Tasks;
using MVC.EntityProperty.Object3D.Properties.Animation;
using MVC.EntityProperty.Object3D.Properties.Axis;
using MVC.EntityProperty.Object3D.Properties.HorizontalMovement;
using MVC.EntityProperty.Object3D.Properties.Levitation;
using MVC.EntityProperty.Object3D.Properties.Operator;
using MVC.EntityProperty.Object3D.Properties.VerticalMovement;
using MVC.EntityProperty.Object3D.Shared;
using UnityEngine;

namespace MVC.Models.Builders
{
    public class Object3DContextBuilder
    {
        public ObjectContext Build(ObjectTable table, PropertyObjectTable propertyObjectTable)
        {
            table.ObjectType = ObjectType.Object3D;
            return new ObjectContext(table, propertyObjectTable);
        }

        /// <summary>
        /// A new, unsaved 3D object of the catalogue item prefabId at the point. Its properties are
        /// the item's defaults from the server, or the built-in 3D defaults when they cannot be had.
        /// </summary>
        public async Task<ObjectContext> Build(string name, string prefabId, GeoPoint point, int eventTableId, int order)
        {
            PropertiesData defaults;
            try
            {
                defaults = await PropertiesDataStorage.GetDefaultData(prefabId);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"Default properties of {prefabId} not loaded: {ex.Message}");
                defaults = PropertiesDataStorage.Default3DObjData;
            }

            var table = new ObjectTable
            {
                EventTableId = eventTableId,
                Order = order,
                Name = name,
                ObjectType = ObjectType.Object3D,
                Longitude = point.Longitude,
                Latitude = point.Latitude,
                Altitude = point.Altitude ?? 0,
                PrefabId = prefabId
            };

            return new ObjectContext(table, ToPropertyTable(defaults));
        }

        private static PropertyObjectTable ToPropertyTable(PropertiesData data)
        {
            var main = data.Get<MainData>();
            var animation = data.Get<AnimationData>();
            var axis = data.Get<AxisData>();
            var horizontal = data.Get<HMovementData>();
            var levitation = data.Get<LevitationData>();
            var vertical = data.Get<VMovementData>();
            var operatorData = data.Get<OperatorData>();

            return new PropertyObjectTable
            {
                OwnerType = "Event",
                IsIconOn = main.IsIconOn,
                FacingToViewerFlag = main.FacingToViewerFlag,
                Autoscale = main.Autoscale,
                Clockwise = main.Clockwise,
                Beldashka = main.Beldashka,
                FlagList = main.FlagList,
                Opacity = main.Opacity,
                YDeg = main.YDeg,
                Height = main.Height,
                ObjectSize = main.ObjectSize,
                RotationSpeed = main.RotationSpeed,
                AnimationEnabled = animation.Enabled,
                AnimationRandomStart = animation.RandomStart,
                AnimationSpeed = animation.Speed,
                RotationXDeg = axis.XDeg,
                RotationZDeg = axis.ZDeg,
                HMovementIsArcPath = horizontal.HMovementIsArcPath,
                HMovementSpeed = horizontal.HMovementSpeed,
                HMovementKeepAboveGround = horizontal.HMovementKeepAboveGround,
                HMovementOnlyInsideSea = horizontal.HMovementOnlyInsideSea,
                HMovementAvoidLargeTerrainElevations = horizontal.HMovementAvoidLargeTerrainElevations,
                LevitationEnabled = levitation.Enabled,
                LevitationFrequency = levitation.Frequency,
                LevitationAmplitude = levitation.Amplitude,
                VMovementIsUp = vertical.IsUp,
                VMovementSpeed = vertical.Speed,
                OperatorSize = operatorData.OperatorSize,
                SortOrder = operatorData.SortOrder,
                SearchPattern = operatorData.SearchPattern,
                Alias = operatorData.Alias
            };
        }
    }
}
