using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Belreto.Framework.Report.Excel;
using Xunit;

namespace Belreto.Framework.Tests
{
    /// <summary>
    /// The Excel automation needs the "Excel.Application" COM server, which no host here
    /// has: the wrappers are given a test double of it in place of the object the constructor finds.
    /// </summary>
    public class ExcelReportTests
    {
        [Fact]
        public void WorkbookOpenedWithUpdateLinksIsSavedUnderTheNewName()
        {
            FakeApplication excel = new FakeApplication();
            // GetUninitializedObject skips the constructor, so no COM server is looked up.
            // SetValue then needs ExcelApplication to derive from AbstractRangeContainer, which
            // declares the comObject field.
            ExcelApplication application = (ExcelApplication)FormatterServices.GetUninitializedObject(typeof(ExcelApplication));
            typeof(AbstractRangeContainer).GetField("comObject", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(application, excel);

            Workbook workbook = application.Workbooks.Open("template.xlsx", XlUpdateLinks.xlUpdateLinksNever);
            workbook.SaveAs("report.xlsx");
            workbook.Close();

            // The fake records updateLinks as its int value, so xlUpdateLinksNever is expected to
            // arrive as 2. The order of the calls is part of the check.
            Assert.Equal(new[] { "Open template.xlsx 2", "SaveAs report.xlsx", "Close" }, excel.Calls.ToArray());
        }

        [Fact]
        public void ZoomOfASheetFittedToPagesReadsAsZero()
        {
            PageSetup pageSetup = (PageSetup)FormatterServices.GetUninitializedObject(typeof(PageSetup));
            // The anonymous object gives Zoom as false, as Excel does for a sheet fitted to pages.
            // The wrapper must read that as 0.
            typeof(PageSetup).GetField("comObject", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pageSetup, new { Zoom = false });
            Assert.Equal(0, pageSetup.Zoom);
        }

        public class FakeApplication
        {
            public List<string> Calls = new List<string>();

            public FakeWorkbooks Workbooks
            {
                // Each read of this property gives a new object, but all of them share one Calls
                // list, so the calls are recorded in order across workbooks.
                get { return new FakeWorkbooks(Calls); }
            }
        }

        public class FakeWorkbooks
        {
            private readonly List<string> calls;

            public FakeWorkbooks(List<string> calls)
            {
                this.calls = calls;
            }

            public FakeWorkbook Open(string path, object updateLinks)
            {
                calls.Add("Open " + path + " " + (int)updateLinks);
                return new FakeWorkbook(calls);
            }
        }

        public class FakeWorkbook
        {
            private readonly List<string> calls;

            public FakeWorkbook(List<string> calls)
            {
                this.calls = calls;
            }

            public void SaveAs(string fileName)
            {
                calls.Add("SaveAs " + fileName);
            }

            public void Close(object saveChanges, object fileName, object routeWorkbook)
            {
                calls.Add("Close");
            }
        }
    }
}
