/*
 * Declares one asynchronous stage whose Run task callers can await.
 */
using System.Threading.Tasks;

namespace MVC.Login.Pipelines
{
    public interface IPipelineStage
    {
        Task Run();
    }
}
