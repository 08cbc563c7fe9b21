/*
 * Holds the main display settings of an object copied out of a PropertyObjectTable.
 * MainSectionView keeps one copy as its current data and another as its default data.
 */
namespace MVC.EntityProperty.Object3D.Properties.Levitation
{
    public class MainData : IPropertyData
    {
        public bool IsIconOn;
        public bool FacingToViewerFlag;
        public bool Autoscale;
        public bool Clockwise;
        public bool Beldashka;
        public int FlagList;
        public float Opacity;
        public float YDeg;
        public float Height;
        public float ObjectSize;
        public float RotationSpeed;

        /// <summary>
        /// Overwrites all eleven fields from the table and returns the same instance. The section
        /// view calls it again after each edit it handles, so the copy follows the table.
        /// </summary>
        public IPropertyData UpdateFrom(PropertyObjectTable table)
        {
            IsIconOn = table.IsIconOn;
            FacingToViewerFlag = table.FacingToViewerFlag;
            Autoscale = table.Autoscale;
            Clockwise = table.Clockwise;
            Beldashka = table.Beldashka;
            FlagList = table.FlagList;
            Opacity = table.Opacity;
            YDeg = table.YDeg;
            Height = table.Height;
            ObjectSize = table.ObjectSize;
            RotationSpeed = table.RotationSpeed;
            return this;
        }
    }
}
