/*
 * Types that can return a deep copy of themselves as T.
 */
namespace QuateVia.levels
{
    public interface IDeepCopyable<T>
    {
        T DeepCopy();
    }
}
