/*
 * Declares one method, DeepClone, which returns the copy as an untyped object.
 */
namespace PRIRORA.UtilsLib
{
    public interface IDeepCloneable
    {
        object DeepClone();
    }
}
