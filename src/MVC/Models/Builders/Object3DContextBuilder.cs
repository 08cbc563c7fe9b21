/*
 * Makes ObjectContexts for 3D objects, either from rows already at hand or as a new, unsaved
 * object of a prefab. The async Build fills an object row and a property row from the prefab's
 * default data. It then hands both rows to the row-based Build, which stamps the kind Object3D on
 * the object row.
 */
using System.Threading.Tasks;
using MVC.EntityProperty.Object3D.Properties.Animation;
using MVC.EntityProperty.Object3D.Properties.Axis;
using MVC.EntityProperty.Object3D.Properties.HorizontalMovement;
using MVC.EntityProperty.Object3D.Properties.Levitation;
using MVC.EntityProperty.Object3D.Properties.Operator;
using MVC.EntityProperty.Object3D.Properties.VerticalMovement;
using MVC.EntityProperty.Object3D.Shared;

namespace MVC.Models.Builders
{
    public class Object3DContextBuilder
    {
        /// <summary>
        /// Sets the kind on the table passed in, so the caller's own row is changed: a placemark
        /// row given here becomes a 3D object row. The context holds both rows themselves rather
        /// than copies of them.
        /// </summary>
        public ObjectContext Build(ObjectTable table, PropertyObjectTable propertyObjectTable)
        {
            table.ObjectType = ObjectType.Object3D;
            return new ObjectContext(table, propertyObjectTable);
        }

        /// <summary>
        /// A new, unsaved 3D object of the prefab at the point, with the prefab's default properties from the server;
        /// while the server keeps none for the prefab (its answer names no PrefabId), the program's own defaults.
        /// </summary>
        public async Task<ObjectContext> Build(string name, string prefabId, GeoPoint point, int eventTableId, int order)
        {
            var defaults = await PropertiesDataStorage.GetDefaultData(prefabId);
            // A null Dto and a null PrefabId both switch to the built-in defaults, so all seven
            // Get calls below read from one data set.
            if (defaults.Dto?.PrefabId == null)
                defaults = PropertiesDataStorage.Default3DObjData;
            var animation = defaults.Get<AnimationData>();
            var axis = defaults.Get<AxisData>();
            var hMovement = defaults.Get<HMovementData>();
            var levitation = defaults.Get<LevitationData>();
            var main = defaults.Get<MainData>();
            var vMovement = defaults.Get<VMovementData>();
            var operatorData = defaults.Get<OperatorData>();

            // Id stays 0, so the row is unsaved, and a point without an altitude is placed at 0.
            // ObjectType is left for the row-based Build to set.
            var table = new ObjectTable
            {
                EventTableId = eventTableId,
                Order = order,
                Name = name,
                Longitude = point.Longitude,
                Latitude = point.Latitude,
                Altitude = point.Altitude ?? 0,
                PrefabId = prefabId
            };

            // Each column takes its value from one of the seven default groups. Columns not named
            // here, such as NameSize or ImageSize, keep their type defaults.
            var properties = new PropertyObjectTable
            {
                OwnerType = "Event",
                IsIconOn = main.IsIconOn,
                AnimationEnabled = animation.Enabled,
                AnimationSpeed = animation.Speed,
                AnimationRandomStart = animation.RandomStart,
                LevitationEnabled = levitation.Enabled,
                LevitationFrequency = levitation.Frequency,
                LevitationAmplitude = levitation.Amplitude,
                FacingToViewerFlag = main.FacingToViewerFlag,
                Autoscale = main.Autoscale,
                Clockwise = main.Clockwise,
                Beldashka = main.Beldashka,
                FlagList = main.FlagList,
                Opacity = main.Opacity,
                YDeg = main.YDeg,
                Height = main.Height,
                ObjectSize = main.ObjectSize,
                HMovementIsArcPath = hMovement.HMovementIsArcPath,
                HMovementSpeed = hMovement.HMovementSpeed,
                HMovementKeepAboveGround = hMovement.HMovementKeepAboveGround,
                HMovementOnlyInsideSea = hMovement.HMovementOnlyInsideSea,
                HMovementAvoidLargeTerrainElevations = hMovement.HMovementAvoidLargeTerrainElevations,
                VMovementIsUp = vMovement.IsUp,
                VMovementSpeed = vMovement.Speed,
                RotationSpeed = main.RotationSpeed,
                RotationXDeg = axis.XDeg,
                RotationZDeg = axis.ZDeg,
                OperatorSize = operatorData.OperatorSize,
                SortOrder = operatorData.SortOrder,
                SearchPattern = operatorData.SearchPattern,
                Alias = operatorData.Alias
            };

            return Build(table, properties);
        }
    }
}
