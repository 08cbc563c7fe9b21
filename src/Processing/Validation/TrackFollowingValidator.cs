using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Unity.Mathematics;

namespace Processing.Validation
{
    /// <summary>
    /// Checks a track-following clip before its route is built: it needs an active track and a
    /// start point, and no breaking point may lie before the start or after the finish along the
    /// active tracks. The keys are placed by their map objects and snapped to the nearest track
    /// point, as TrackBuilder does; the misplaced breaking points are the InvalidEntities of both
    /// breaking-point errors, so that "Yes" clears them all.
    /// </summary>
    public class TrackFollowingValidator
    {
        public ValidationResult Validate(ClipContext context, SceneEntitiesController sceneEntitiesController)
        {
            var result = new ValidationResult();
            var tracks = context.Entities.OfType<TrackContext>().Where(t => t.IsActiveInClip).ToList();
            if (tracks.Count == 0)
            {
                result.AddError(new ValidationError(ValidationErrorType.NoTrack, "The clip has no active track."));
                return result;
            }

            var start = context.Keys.FirstOrDefault(k => k.SegmentType == SegmentType.StartPoint);
            if (start == null)
            {
                result.AddError(new ValidationError(ValidationErrorType.NoStartPoint, "The clip has no start point."));
                return result;
            }

            List<double3> route = tracks.SelectMany(t => t.WorldPositions).ToList();
            int IndexOnRoute(IKeyContext key, List<double3> points) =>
                sceneEntitiesController.SceneObjectsStorage.TryGetEntity(key, out var connection) && connection.SceneObject != null
                    ? MathHelper.FindClosestPoint(ArcGISHelper.ConvertGeographicToWorld(connection.SceneObject.GetComponent<ArcGISLocationComponent>().Position), points).closestIndex
                    : -1;

            int startIndex = IndexOnRoute(start, route);
            var finish = context.Keys.FirstOrDefault(k => k.SegmentType == SegmentType.FinishPoint);
            int finishIndex = finish == null ? -1 : IndexOnRoute(finish, route);
            if (finishIndex < 0)
            {
                finishIndex = route.Count - 1;
            }
            else if (finishIndex < startIndex)
            {
                // As TrackBuilder: a finish found before the start is looked for after it.
                finishIndex = startIndex + IndexOnRoute(finish, route.Skip(startIndex).ToList());
            }

            var breakingPoints = context.Keys.Where(k => k.SegmentType == SegmentType.BreakingPoint)
                .Select(k => (key: k, index: IndexOnRoute(k, route)))
                .Where(b => b.index >= 0)
                .ToList();
            var beforeStart = breakingPoints.Where(b => b.index < startIndex).Select(b => b.key).ToList();
            var afterFinish = breakingPoints.Where(b => b.index > finishIndex).Select(b => b.key).ToList();
            var invalidEntities = beforeStart.Concat(afterFinish).Cast<IEntityClipContext>().ToList();

            if (beforeStart.Count > 0)
            {
                result.AddError(new ValidationError(ValidationErrorType.InvalidBreakingPointsStart,
                    $"Breaking points before the start point: {Names(beforeStart)}. Clear their segment types?"), invalidEntities);
            }
            if (afterFinish.Count > 0)
            {
                result.AddError(new ValidationError(ValidationErrorType.InvalidBreakingPointsEnd,
                    $"Breaking points after the finish point: {Names(afterFinish)}. Clear their segment types?"), invalidEntities);
            }
            return result;
        }

        private static string Names(List<IKeyContext> keys) => string.Join(", ", keys.Select(k => k.Table.Name));
    }
}
