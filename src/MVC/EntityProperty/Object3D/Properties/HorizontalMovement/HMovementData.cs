/*
 * Holds the horizontal-movement settings copied out of a PropertyObjectTable.
 */
namespace MVC.EntityProperty.Object3D.Properties.HorizontalMovement
{
    public class HMovementData : IPropertyData
    {
        public bool HMovementIsArcPath;
        public float HMovementSpeed;
        public float RotationSpeed;
        public bool HMovementKeepAboveGround;
        public bool HMovementOnlyInsideSea;
        public bool HMovementAvoidLargeTerrainElevations;

        /// <summary>
        /// Overwrites all six fields from the table and returns this same instance, so new
        /// HMovementData().UpdateFrom(table) creates and fills a copy in one expression.
        /// RotationSpeed comes from the same table field that MainData reads.
        /// </summary>
        public IPropertyData UpdateFrom(PropertyObjectTable table)
        {
            HMovementIsArcPath = table.HMovementIsArcPath;
            HMovementSpeed = table.HMovementSpeed;
            RotationSpeed = table.RotationSpeed;
            HMovementKeepAboveGround = table.HMovementKeepAboveGround;
            HMovementOnlyInsideSea = table.HMovementOnlyInsideSea;
            HMovementAvoidLargeTerrainElevations = table.HMovementAvoidLargeTerrainElevations;
            return this;
        }
    }
}
