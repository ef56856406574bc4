// Stand-in for the Rewired input plug-in (Rewired.Interfaces): the interface every controller extension implements.
namespace Rewired.Interfaces
{
    public interface IControllerExtension
    {
    }
}
