using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GarsaNex.DataAccess;
using GarsaNex.LocalTemplate;
using Xunit;

namespace GarsaNex.Tests
{
    // What the Templates page calls outside its WPF class.
    [Collection("Program")]
    public class TemplatesPageTests
    {
        [Fact]
        public void ImportIdsAndAutoSelectOs()
        {
            // An imported template without an id gets a six-digit one; publishing makes an
            // eighteen-digit author key.
            Assert.Matches(new Regex("^[0-9]{6}$"), LocalTemplateManager.GenerateUID());
            Assert.Matches(new Regex("^[0-9]{18}$"), LocalTemplateManager.GenerateKey());

            string mine = Path.Combine(LocalTemplateManager.GetMyTemplatesPath(), "auto.xml");
            File.WriteAllText(mine, "<sequence name='Auto' uid='555555' version='3.0' runOnOs='16,18,-17'><group name='G'/></sequence>");
            try
            {
                TemplateFile file = TemplateCollectionManager.GetAllTemplateFiles().Single(f => f.Name == "Auto");
                Assert.Equal("16,18,-17", LocalTemplateManager.GetTemplateSupportedOS(file));
                Assert.Equal("555555", file.TemplateInfo.Id);
            }
            finally
            {
                File.Delete(mine);
            }
        }
    }
}
