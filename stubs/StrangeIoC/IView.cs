// Small working replacement for StrangeIoC: the marker interface of views.
namespace strange.extensions.mediation.api
{
    public interface IView
    {
    }
}
