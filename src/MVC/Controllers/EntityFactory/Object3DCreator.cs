using Enviroment;
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts.Messages;

namespace MVC.Controllers.EntityFactory
{
    /// <summary>
    /// A 3D object is chosen in the 3D browser first: this opens the browser for a new object, which
    /// then places it at the clicked point.
    /// </summary>
    public class Object3DCreator : EntityCreator
    {
        public Object3DCreator(EntityUploadProvider provider) : base(provider)
        {
        }

        public override void Execute(MapEnviroment enviroment)
        {
            var position = enviroment.ScreenClickPosition;
            Dispatcher.Default.Pub(new Open3DBrowserMsg { NewObject = true, X = position.x, Y = position.y, Z = position.z });
        }
    }
}
