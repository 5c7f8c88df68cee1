using System;
using System.ComponentModel;
using System.Linq;
using PRIRORA.UtilsLib.Reflection;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class ReflectionTests
    {
        public enum Colour
        {
            [Description("Bright red"), ShortDescription("Red")]
            Red,
            [Description("Deep green")]
            Green,
            Blue
        }

        [ShortDescription("widget")]
        private class Widget
        {
        }

        private class Plain
        {
        }

        private class Channel
        {
            [ShortDescription("gain")]
            public double Gain { get; set; } = 1.5;

            [ShortDescription("label")]
            public object Label { get; set; } = 3;

            public string Name { get; set; } = "channel";
        }

        [Fact]
        public void AttributeHelpersReadAttributesOfTypesAndEnumEntries()
        {
            Assert.Equal("widget", typeof(Widget).GetAttribute<ShortDescriptionAttribute>().ShortDescription);
            Assert.Equal("widget", new Widget().GetAttribute<ShortDescriptionAttribute>().ShortDescription);
            Assert.Null(typeof(Plain).GetAttribute<ShortDescriptionAttribute>());
            Assert.Single(typeof(Widget).GetAttributes<ShortDescriptionAttribute>());
            Assert.Equal("widget", new Widget().GetValueFromAttribute<ShortDescriptionAttribute, string>(a => a.ShortDescription, "none"));
            Assert.Equal("none", new Plain().GetValueFromAttribute<ShortDescriptionAttribute, string>(a => a.ShortDescription, "none"));

            var shortDescriptions = AttributeHelpers.GetFromEnumEntries<Colour, ShortDescriptionAttribute>();
            Assert.Equal("Red", shortDescriptions[Colour.Red].ShortDescription);
            Assert.Null(shortDescriptions[Colour.Blue]);
            var descriptions = AttributeHelpers.GetMultiFromEnumEntries<Colour, DescriptionAttribute>();
            Assert.Equal("Deep green", descriptions[Colour.Green].Single().Description);
            Assert.Empty(descriptions[Colour.Blue]);
            Assert.Throws<ArgumentException>(() => typeof(int).GetFromEnumEntries<DescriptionAttribute>());
        }

        [Fact]
        public void EnumDescriptionsAndLookupByDescription()
        {
            Assert.Equal("Bright red", Colour.Red.ToDescription());
            Assert.Equal("Blue", Colour.Blue.ToDescription());
            Assert.Equal("Red", Colour.Red.ToShortDescription());
            Assert.Equal("Deep green", Colour.Green.ToShortDescription());
            Assert.Equal("Deep green", EnumValueHelper<Colour>.GetEnumValueDisplayName(Colour.Green));

            Assert.True("Deep green".TryGetEnumValue(out Colour green));
            Assert.Equal(Colour.Green, green);
            Assert.False("Red".TryGetEnumValue(out Colour _));
            Assert.True(Colour.Blue.IsIn(Colour.Red, Colour.Blue));
            Assert.False(Colour.Green.IsIn(Colour.Red, Colour.Blue));
            Assert.Equal(new[] { Colour.Red, Colour.Green, Colour.Blue }, EnumExtensions.GetEnumEntries<Colour>());
            Assert.Throws<ArgumentException>(() => EnumExtensions.GetEnumEntries<int>());
        }

        [Fact]
        public void AttributedPropertyValuesAreReadAndCached()
        {
            var channel = new Channel();
            var gainProperty = typeof(Channel).GetProperty(nameof(Channel.Gain));

            var gain = channel.GetPropertyValue<ShortDescriptionAttribute, double>(gainProperty);

            Assert.Equal("gain", gain.Attribute.ShortDescription);
            Assert.Equal(1.5, gain.Value);
            Assert.Null(channel.GetPropertyValue<ShortDescriptionAttribute, string>(typeof(Channel).GetProperty(nameof(Channel.Name))));
            Assert.Null(channel.GetPropertyValue<ShortDescriptionAttribute, string>(typeof(Channel).GetProperty(nameof(Channel.Label))).Value);

            using var cache = new AttributedPropertyCache();
            Assert.Same(cache.GetPropertyInfo(typeof(Channel)), cache.GetPropertyInfo(typeof(Channel)));
            Assert.Equal(3, cache.GetPropertyInfo(typeof(Channel)).Count());
            Assert.Same(cache.GetCustomAttributes<ShortDescriptionAttribute>(gainProperty), cache.GetCustomAttributes<ShortDescriptionAttribute>(gainProperty));
            Assert.Empty(cache.GetCustomAttributes<DescriptionAttribute>(gainProperty));
            Assert.Single(cache.GetCustomAttributes<ShortDescriptionAttribute>(gainProperty));
        }
    }
}
