using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Represents a simple IoC Container for registering classes as either singletons
    /// or as keyed instances.
    /// </summary>
    public class Container : IDisposable
    {
        /// <summary>
        /// A null value marks a registered type whose instance is created on the first Get.
        /// </summary>
        private readonly Dictionary<Type, object?> m_singletons = new();
        /// <summary>
        /// Per service type, maps key to instance under the same null-means-deferred rule. Keys
        /// compare with the default ordinal, case-sensitive string comparison.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, object?>> m_instances = new();
        /// <summary>
        /// Gets take the upgradeable read mode, which only one thread can hold at a time, so
        /// concurrent Gets run one after another.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock = new();

        /// <summary>
        /// Creates a new instance of the <see cref="Container"/> class.
        /// </summary>
        public Container()
        {
        }

        // Static Methods

        /// <summary>
        /// Determines if the specified <paramref name="type"/> has a parameterless constructor.
        /// </summary>
        /// <param name="type">The<see cref="Type"/> to evaluate.</param>
        /// <returns>Indicator as to if a the specified <paramref name="type"/> has a parameterless constructor.</returns>
        public static bool HasParameterlessConstructor(Type type) =>
            type.GetConstructor(Type.EmptyTypes) is not null;

        /// <summary>
        /// Registers a singleton service with the <see cref="Container"/>.
        /// </summary>
        /// <typeparam name="TService">The <see cref="Type"/> of the service.</typeparam>
        /// <param name="service">The instance of class implementing <typeparamref name="TService"/> to be used as singleton.</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown in two cases:<br />
        /// 1) <typeparamref name="TService"/> does not have parameterless constructor for deferred instantiation.<br />
        /// 2) Attempted to register <typeparamref name="TService"/> as singleton multiple times. 
        /// </exception>
        public Container Register<TService>(TService? service = null) where TService : class
        {
            Type serviceType = typeof(TService);

            // Checked before taking the lock. Passing an instance skips the check entirely.
            if (service is null && !HasParameterlessConstructor(serviceType))
                throw new InvalidOperationException($"Deferred instantiation not possible for service type {serviceType}");

            m_lock.EnterWriteLock();

            try
            {
                // Any earlier registration counts, deferred or not. Singletons and keyed instances
                // are kept apart, so the same type may appear in both.
                if (m_singletons.ContainsKey(serviceType))
                    throw new InvalidOperationException($"Singleton of {serviceType} has already been registered.");

                // For singletons, null value will be replaced with instance on first request
                m_singletons[serviceType] = service;
            }
            finally
            {
                m_lock.ExitWriteLock();
            }

            return this;
        }

        /// <summary>
        /// Registers a service with the <see cref="Container"/>.
        /// </summary>
        /// <typeparam name="TService">The <see cref="Type"/> of the service.</typeparam>
        /// <param name="key">A key associating the instance of <typeparamref name="TService"/> to be registered.</param>
        /// <param name="service">The instance of class implementing <typeparamref name="TService"/> to be registered.</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown in two cases:<br />
        /// 1) <typeparamref name="TService"/> does not have parameterless constructor for deferred instantiation.<br />
        /// 2) Attempted to register the instance of a class implementing <typeparamref name="TService"/> multiple times with the same key. 
        /// </exception>
        public Container Register<TService>(string key, TService? service = null) where TService : class
        {
            Type serviceType = typeof(TService);

            if (service is null && !HasParameterlessConstructor(serviceType))
                throw new InvalidOperationException($"Deferred instantiation not possible for service type {serviceType}");

            m_lock.EnterWriteLock();

            try
            {
                // A null key throws ArgumentNullException from the dictionary on either branch.
                if (!m_instances.ContainsKey(serviceType))
                    m_instances[serviceType] = new Dictionary<string, object?>();
                else if (m_instances[serviceType].ContainsKey(key))
                    throw new InvalidOperationException($"Instance of {serviceType} has already been registered with key \"{key}\".");

                // For instances, null value will be replaced with instance on first request
                m_instances[serviceType][key] = service;
            }
            finally
            {
                m_lock.ExitWriteLock();
            }

            return this;
        }

        /// <summary>
        /// Determines if the <see cref="Container"/> contains a singleton of the specified <typeparamref name="TService"/>.
        /// </summary>
        /// <typeparam name="TService">The <see cref="Type"/> of the service to search for.</typeparam>
        /// <returns>Indicator as to if the <see cref="Container"/> contains a singleton of the specified <typeparamref name="TService"/>.</returns>
        public bool Contains<TService>() where TService : class =>
            Contains(typeof(TService));

        /// <summary>
        /// Determines if the <see cref="Container"/> contains a singleton of the specified <paramref name="serviceType"/>.
        /// </summary>
        /// <param name="serviceType">The <see cref="Type"/> of the service to search for.</param>
        /// <returns>Indicator as to if the <see cref="Container"/> contains a singleton of the specified <paramref name="serviceType"/>.</returns>
        public bool Contains(Type serviceType)
        {
            // Looks only at singletons. Keyed registrations are not seen here.
            m_lock.EnterUpgradeableReadLock();

            try
            {
                // True for a deferred registration even before its instance exists.
                return m_singletons.ContainsKey(serviceType);
            }
            finally
            {
                m_lock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Gets an instance of the specified <typeparamref name="TService"/>.
        /// </summary>
        /// <typeparam name="TService">The type of the service to return.</typeparam>
        /// <returns>The instance of the specified <typeparamref name="TService"/> for this <see cref="Container"/>.</returns>
        public TService? Get<TService>() where TService : class =>
            Get(typeof(TService)) as TService;

        /// <summary>
        /// Gets an instance of the specified <paramref name="serviceType"/>.
        /// </summary>
        /// <param name="serviceType">A <see cref="Type"/> of the service to return.</param>
        /// <returns>The instance of the specified <paramref name="serviceType"/> for this <see cref="Container"/>.</returns>
        public object? Get(Type serviceType)
        {
            m_lock.EnterUpgradeableReadLock();

            try
            {
                // Has not been registered, could not return a concrete type
                if (!m_singletons.ContainsKey(serviceType))
                    return null;

                // If instance is null, this is a deferred instantiation, so
                // create the instance on first use
                object? singleton = m_singletons[serviceType];

                // This registration is a deferred instantiation, so
                // create and return the instance on first use
                if (singleton is null)
                {
                    // Upgrading from upgradeable read to write is permitted. Because only one
                    // thread holds the upgradeable mode, two callers cannot both see null and
                    // create two instances.
                    m_lock.EnterWriteLock();

                    try
                    {
                        // Creates the registered type itself through its public parameterless
                        // constructor. The lock is not recursive, so a constructor that calls back
                        // into this container throws LockRecursionException. A constructor
                        // exception arrives wrapped in TargetInvocationException and leaves the
                        // entry null, so the next Get tries again.
                        singleton = Activator.CreateInstance(serviceType);
                        m_singletons[serviceType] = singleton;
                    }
                    finally
                    {
                        m_lock.ExitWriteLock();
                    }
                }

                // Simply return concretely registered instance
                return singleton;
            }
            finally
            {
                m_lock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Gets a reference of the specified <typeparamref name="TService"/>.
        /// </summary>
        /// <typeparam name="TService">The type of the service to return.</typeparam>
        /// <param name="key">Key for the instance of the specified <typeparamref name="TService"/> to return.</param>
        /// <returns>The instance of the specified <typeparamref name="TService"/> with specified <paramref name="key"/>.</returns>
        public TService? Get<TService>(string key) where TService : class =>
            Get(typeof(TService), key) as TService;

        /// <summary>
        /// Gets a reference of the specified <paramref name="serviceType"/>.
        /// </summary>
        /// <param name="serviceType">A <see cref="Type"/> of the service to return.</param>
        /// <param name="key">Key for the reference of the specified <paramref name="serviceType"/> to return.</param>
        /// <returns>The instance of the specified <paramref name="serviceType"/> with specified <paramref name="key"/>.</returns>
        public object? Get(Type serviceType, string key)
        {
            m_lock.EnterUpgradeableReadLock();

            try
            {
                // Has not been registered, could not return a concrete type
                if (!m_instances.ContainsKey(serviceType))
                    return null;

                // The key-to-instance map for this service type.
                Dictionary<string, object?> keyedInstances = m_instances[serviceType];

                // An unknown key returns null, like an unregistered type.
                if (!keyedInstances.ContainsKey(key))
                    return null;

                // If instance is null, this is a deferred instantiation, so
                // create the instance on first use
                object? item = keyedInstances[key];

                // This registration is a deferred instantiation, so
                // create and return the instance on first use
                if (item is null)
                {
                    m_lock.EnterWriteLock();

                    try
                    {
                        // Each key gets its own instance, created and stored under the same
                        // locking and failure rules as singletons.
                        item = Activator.CreateInstance(serviceType);
                        keyedInstances[key] = item;
                    }
                    finally
                    {
                        m_lock.ExitWriteLock();
                    }
                }

                // Simply return concretely registered instance
                return item;
            }
            finally
            {
                m_lock.ExitUpgradeableReadLock();
            }
        }

        #region [ IDisposable ]

        /// <summary>
        /// Disposes this instance and cleans up the managed and unmanaged resources 
        /// used by the container.
        /// </summary>
        /// <remarks>
        /// Will be called implicitly via the <see cref="IDisposable"/> "using" call.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this instance and any unmanaged resources, if any, that it may use. 
        /// </summary>
        /// <param name="canDisposeManagedResources"><c>true</c> if can dispose of managed and unmanaged; <c>false</c> for unmanaged only.</param>
        /// <remarks>
        /// Leave protected virtual in case an extended class needs to override default disposal behavior.
        /// </remarks>
        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            // Any inheriting classes should be able to dispose of their unmanaged objects always; however,
            // managed objects may have already been disposed from the parent Dispose call, so don't call
            // again in that case...
            if (!canDisposeManagedResources)
                return;
            
            // Only the lock is released here. Registered instances are left as they are.
            m_lock.Dispose();
        }
        
        #endregion
    }
}
