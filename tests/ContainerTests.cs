/*
 * Checks Container registration and lookup. It covers type-keyed and string-keyed registrations,
 * with either a given instance or one created on first use, and it also covers duplicate
 * registrations and types that cannot be created. IClock, Clock and NamedClock give an interface,
 * a class with a parameterless constructor and a class without one.
 */
using System;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class ContainerTests
    {
        public interface IClock
        {
        }

        public class Clock : IClock
        {
        }

        /// <summary>
        /// It has no parameterless constructor, so the container can only hold NamedClock as a
        /// given instance.
        /// </summary>
        public class NamedClock
        {
            public NamedClock(string name)
            {
            }
        }

        [Fact]
        public void HandsOutSingletonsAndKeyedInstancesCreatedOnFirstUse()
        {
            using var container = new Container();
            var fixedClock = new Clock();
            // The chain registers a Clock singleton that is created when first requested, a fixed
            // IClock instance, a keyed Clock created on first use and a keyed fixed instance.
            container.Register<Clock>().Register<IClock>(fixedClock).Register<Clock>("deferred").Register<Clock>("fixed", fixedClock);

            Assert.True(container.Contains<Clock>());
            Assert.False(container.Contains<NamedClock>());
            var singleton = container.Get<Clock>();
            Assert.NotNull(singleton);
            Assert.Same(singleton, container.Get<Clock>());
            Assert.Same(fixedClock, container.Get<IClock>());

            var keyed = container.Get<Clock>("deferred");
            Assert.NotNull(keyed);
            Assert.NotSame(singleton, keyed);
            Assert.Same(keyed, container.Get(typeof(Clock), "deferred"));
            Assert.Same(fixedClock, container.Get<Clock>("fixed"));
            // An unknown key, an unregistered type and a key registered only for another type all
            // return null rather than throwing.
            Assert.Null(container.Get<Clock>("unknown"));
            Assert.Null(container.Get<NamedClock>());
            Assert.Null(container.Get<NamedClock>("deferred"));
        }

        [Fact]
        public void RefusesDuplicatesAndTypesItCannotCreate()
        {
            using var container = new Container();
            container.Register<Clock>().Register<Clock>("a");

            Assert.Throws<InvalidOperationException>(() => container.Register<Clock>());
            Assert.Throws<InvalidOperationException>(() => container.Register<Clock>("a"));
            // An interface has no constructor to call, so registering it without an instance
            // throws, as NamedClock does below.
            Assert.Throws<InvalidOperationException>(() => container.Register<IClock>());
            Assert.Throws<InvalidOperationException>(() => container.Register<NamedClock>("b"));
            Assert.False(Container.HasParameterlessConstructor(typeof(NamedClock)));
            container.Register(new NamedClock("given"));
            Assert.NotNull(container.Get<NamedClock>());
        }
    }
}
