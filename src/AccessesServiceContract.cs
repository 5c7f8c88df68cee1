/*
 * An abstract base that satisfies IAccessesService through explicit implementation only; both
 * AccessService overloads throw NotSupportedException, so neither delegate is ever invoked.
 */
using System;

namespace PRIRORA.UtilsLib
{
	internal abstract class AccessesServiceContract<TService> : IAccessesService<TService> where TService : class
	{
		protected AccessesServiceContract()
		{
		}

		#region IAccessesService
		bool IAccessesService<TService>.AccessService(Action<TService> action)
		{
			throw new NotSupportedException();
		}

		TResult IAccessesService<TService>.AccessService<TResult>(Func<TService, TResult> func)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
