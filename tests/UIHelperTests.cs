using Xunit;

namespace Prometheus.UIUtility.Tests
{
    public class UIHelperTests
    {
        [Fact]
        public void CompileResourceString_PointsIntoThisAssembly()
        {
            var uri = UIHelper.CompileResourceString("Images/a.png");

            Assert.Equal("/jSLCore.Client.Presentation.Wpf;component/Images/a.png", uri.OriginalString);
            Assert.Equal("jSLCore.Client.Presentation.Wpf", typeof (UIHelper).Assembly.GetName().Name);
        }
    }
}
