using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Interface for using WCF services.
    /// Note that, if you need to use the value returned by AccessService(), just use the function-call:
    /// T AccessService(Func&lt;IAsynchronousNodeServiceWcf, T> func);
    /// </summary>
    /// <typeparam name="TService"></typeparam>
    public interface IAccessesService<out TService> where TService : class
    {
        /// <summary>
        /// Returns a bool, presumably whether the call ran; use the Func overload to get a result.
        /// </summary>
        bool AccessService(Action<TService> action);

        TResult AccessService<TResult>(Func<TService, TResult> func);
    }
}
