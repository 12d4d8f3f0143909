using System.Drawing;
using System.Linq;
using System.Reflection;
using Xunit;

namespace ZensaLix.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryLanguageStringHasAText()
        {
            var missing = typeof(Language).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string))
                .Where(p => string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name)
                .ToList();

            Assert.Empty(missing);
        }

        [Fact]
        public void LanguageTextsTakeTheNumbersTheirCallersFormat()
        {
            Assert.Equal("alice accepted dcc send of file a.txt", string.Format(Language._0AcceptedDccSendOfFile1, "alice", "a.txt"));
        }

        [Fact]
        public void EveryResourceReturnsAValue()
        {
            foreach (var property in typeof(Properties.Resources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
            {
                var value = property.GetValue(null);
                Assert.True(value != null, property.Name);
                if (value is Image image)
                {
                    Assert.True(image.Width > 0, property.Name);
                }
            }
        }
    }
}
