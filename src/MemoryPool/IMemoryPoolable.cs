/*
 * Declares Reset, which MemoryPool calls when an item is returned, and Free.
 */
namespace PRIRORA.UtilsLib.MemoryPool
{
    public interface IMemoryPoolable
    {
        void Reset();
        void Free();
    }
}
