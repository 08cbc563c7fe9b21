namespace Processing.Validation
{
    public class TrackFollowingValidator
    {
        public ValidationResult Validate(ClipContext context, SceneEntitiesController sceneEntitiesController) => throw new System.NotImplementedException("TODO-FILL");
    }
}
