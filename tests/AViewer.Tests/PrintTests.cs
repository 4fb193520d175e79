using System.Linq;
using AViewer.Service;
using AViewer.Tools;
using Xunit;

namespace AViewer.Tests
{
    /// <summary>
    /// The page numbers printed on the pages of a print job.
    /// </summary>
    public class PrintTests
    {
        public PrintTests()
        {
            TestEnvironment.Init();
        }

        /// <summary>
        /// Four printed pages: numbering starts at the start number on the "from page"; the pages
        /// before it get no number; {1} is the last number.
        /// </summary>
        [Theory]
        [InlineData("{0}", 1, 1, "1|2|3|4")]
        [InlineData("{0} / {1}", 5, 2, "|5 / 7|6 / 7|7 / 7")]
        public void PageCodeFollowsTemplateStartNumberAndFromPage(string template, int start, int from, string expected)
        {
            PrintSetting setting = new PrintSetting();
            setting.PrintPageCode.Template = template;
            setting.PrintPageCode.StartNumber = start;
            setting.PrintPageCode.FromPage = from;

            Assert.Equal(expected, string.Join("|", Enumerable.Range(0, 4).Select(i => Helper.GetPrintPageCode(i, 4, setting))));
        }
    }
}
