namespace MVC.EntityProperty.Object3D.Properties.Operator
{
    /// <summary>
    /// The operator publishes the catalogue data of the open 3D object.
    /// </summary>
    public struct UploadDefaultPropertiesMsg
    {
        public string CategoryId;
        public int SortOrder;
        public string SearchPattern;
        public float OperatorSize;
        public bool UploadPreview;
        public string Alias;
        public string Icon;
    }
}
