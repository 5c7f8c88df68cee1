using System;

namespace PRIRORA.UtilsLib
    {
    /// <summary>
    /// This is a simple base class for enabling classes that hold unmanaged resources to properly implement cleanup code.
    /// </summary>
    public abstract class DisposableObject : IDisposable
        {
        protected DisposableObject()
            {
            }

        ~DisposableObject()
            {
            // The finalizer passes false because managed objects it references may already have
            // been finalized.
            Dispose(false);
            }

        #region IDisposable Members

        public void Dispose()
            {
            Dispose(true);
            // Cleanup has already run, so the finalizer must not repeat it.
            GC.SuppressFinalize(this);
            }

        #endregion

        protected virtual void Dispose(bool canDisposeManagedResources)
            {
            }
        }
    }
