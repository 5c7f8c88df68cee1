using System;
using System.Collections.Generic;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class ObjectModelTests
    {
        private static int s_earlyConstructions;
        private static int s_singletonConstructions;

        public class EarlyConstructed : EarlyStaticConstruction
        {
            static EarlyConstructed()
            {
                s_earlyConstructions++;
            }
        }

        public class OnlyOne : Singleton<OnlyOne>
        {
            public OnlyOne()
            {
                s_singletonConstructions++;
            }
        }

        private sealed class Resource : DisposableObject
        {
            public bool? DisposedManagedResources { get; private set; }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                DisposedManagedResources = canDisposeManagedResources;
                base.Dispose(canDisposeManagedResources);
            }
        }

        private sealed class Volume : DynamicPropertyObject
        {
            private int m_level;

            public int Level
            {
                get { return m_level; }
                set
                {
                    m_level = value;
                    OnPropertyChanged(nameof(Level));
                }
            }
        }

        [Fact]
        public void SingletonCreatesOneInstanceOnFirstUse()
        {
            Assert.Equal(0, s_singletonConstructions);

            var instance = OnlyOne.Instance;

            Assert.Same(instance, OnlyOne.Instance);
            Assert.Equal(1, s_singletonConstructions);
        }

        [Fact]
        public void DisposeAllDisposesEveryItemAndSkipsNulls()
        {
            var first = new Resource();
            var second = new Resource();

            new IDisposable[] { first, null, second }.DisposeAll();
            ((IEnumerable<IDisposable>)null).DisposeAll();

            Assert.True(first.DisposedManagedResources);
            Assert.True(second.DisposedManagedResources);
        }

        [Fact]
        public void PropertyChangesAreNotified()
        {
            var volume = new Volume();
            var changed = new List<string>();
            volume.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            volume.Level = 3;

            Assert.Equal(new[] { nameof(Volume.Level) }, changed);
        }

        [Fact]
        public void ConstructThemRunsTheStaticConstructorsOfTheCallersDerivedTypes()
        {
            Assert.Equal(0, s_earlyConstructions);

            EarlyStaticConstruction.ConstructThem();

            Assert.Equal(1, s_earlyConstructions);
        }
    }
}
