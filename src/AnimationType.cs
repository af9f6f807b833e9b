/*
 * Names the animation kinds; None is the only one defined.
 */
namespace Mvvm.Core
{
    public enum AnimationType
    {
        None
    }
}
