// Stand-in for the Unity player: the boot scene, which opens the database and then loads the main window.
namespace Player
{
    internal static partial class SceneTable
    {
        // SqlDataBootstrap keeps its own object across scenes (DontDestroyOnLoad); the box shows a fatal error when the
        // database is newer than the program.
        [Scene]
        private static void BootScene()
        {
            EventSystem();
            MessageBox(Canvas());
            Root("SqlDataBootstrap", typeof(SqlDataBootstrap));
        }
    }
}
