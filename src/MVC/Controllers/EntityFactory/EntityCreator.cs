using Enviroment;

namespace MVC.Controllers.EntityFactory
{
    /// <summary>
    /// Creates a new entity of one kind at the spot a menu was opened on.
    /// </summary>
    public abstract class EntityCreator
    {
        protected readonly EntityUploadProvider Provider;

        protected EntityCreator(EntityUploadProvider provider)
        {
            Provider = provider;
        }

        public abstract void Execute(MapEnviroment enviroment);
    }
}
