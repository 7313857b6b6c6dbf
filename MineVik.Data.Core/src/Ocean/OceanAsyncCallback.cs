/*
 * Two callback shapes: one without arguments, one receiving an IOceanAsyncResult<T>.
 */
namespace MineVik.Data.Core.Ocean
{
    public delegate void OceanAsyncCallback();
    public delegate void OceanAsyncCallback<T>(IOceanAsyncResult<T> result);
}
