/*
 * Checks through reflection that each public static string property of Resources returns non-empty
 * text, both under the default culture (null) and under fr-FR. The finally block restores the
 * default culture so that later tests are not affected.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using StringResources;
using Xunit;

namespace Tests
{
    public class StringResourcesTests
    {
        [Fact]
        public void EveryStringHasItsTextInAnyCulture()
        {
            var strings = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).ToList();
            // The count is fixed at 150, so adding or removing a resource string makes this test
            // fail until the number is updated.
            Assert.Equal(150, strings.Count);
            try
            {
                foreach (var culture in new[] { null, new CultureInfo("fr-FR") })
                {
                    Resources.Culture = culture;
                    foreach (var property in strings)
                        Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name);
                }
            }
            finally
            {
                Resources.Culture = null;
            }
        }
    }
}
