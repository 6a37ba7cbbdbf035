using System.IO;
using Xunit;

namespace Tests
{
    public class ModHUTests
    {
        [Fact]
        public void AwakeWithoutRulesFileWarnsAndPatchesNothing()
        {
            string log = Host.Run(new ReppoModHU.Plugin(), "Awake");

            Assert.Contains("Rules file not found: " + Path.Combine(Path.GetDirectoryName(typeof(ReppoModHU.Plugin).Assembly.Location), "ReppoModHU.txt"), log);
            Assert.DoesNotContain("patched", log);
        }
    }
}
