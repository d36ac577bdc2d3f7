/*
 * Checks that UIHelper builds resource URIs against its own assembly, and that the assembly's
 * compiled WPF resources contain the default visual style.
 */
using System.Collections;
using System.Linq;
using System.Resources;
using Xunit;

namespace Prometheus.UIUtility.Tests
{
    public class UIHelperTests
    {
        [Fact]
        public void CompileResourceString_PointsIntoThisAssembly()
        {
            var uri = UIHelper.CompileResourceString("Images/a.png");

            // The expected path uses component pack syntax, and the next assertion ties its prefix
            // to the real assembly name.
            Assert.Equal("/jSLCore.Client.Presentation.Wpf;component/Images/a.png", uri.OriginalString);
            Assert.Equal("jSLCore.Client.Presentation.Wpf", typeof (UIHelper).Assembly.GetName().Name);
        }

        [Fact]
        public void AssemblyResources_HoldDefaultVisualStyle()
        {
            var assembly = typeof (UIHelper).Assembly;
            using (var stream = assembly.GetManifestResourceStream("jSLCore.Client.Presentation.Wpf.g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                // The entry keys are resource names in the compiled stream, where the XAML
                // dictionary shows up under its compiled .baml name.
                var names = reader.Cast<DictionaryEntry>().Select(entry => (string) entry.Key);

                Assert.Contains("defaultwpfvisualstyle.baml", names);
            }
        }
    }
}
