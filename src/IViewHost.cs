/*
 * Declares no members; it only marks a type as a view host.
 */
namespace Mvvm.Core
{
    public interface IViewHost
    {
    }
}
