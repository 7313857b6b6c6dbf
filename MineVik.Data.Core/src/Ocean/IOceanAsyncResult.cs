/*
 * Read-only pair of a typed Result and a Cancel flag, passed to OceanAsyncCallback<T>.
 */
namespace MineVik.Data.Core.Ocean
{
    public interface IOceanAsyncResult<T>
    {
        bool Cancel { get; }
        T Result { get; }
    }
}
