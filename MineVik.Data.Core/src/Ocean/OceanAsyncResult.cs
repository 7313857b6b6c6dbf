/*
 * Immutable implementation of IOceanAsyncResult<T>: both values are set only in the constructor,
 * and the one-argument constructor sets Cancel to false.
 */
namespace MineVik.Data.Core.Ocean 
{ 
    public class OceanAsyncResult<T> : IOceanAsyncResult<T>
    {
        private bool _Cancel;
        public bool Cancel { get { return _Cancel; } }
        
        private T _Result;
        public T Result { get { return _Result; } }
        
        public OceanAsyncResult(T result)
            : this(result, false)
        {
        }

        public OceanAsyncResult(T result, bool cancel)
        {
            _Result = result;
            _Cancel = cancel;
        }
    }
}
