/*
 * Drives the Search button over a temporary tree, then calls the private helpers formatParameter
 * and getSearch by reflection. The button tests check the window title, which shows the query and
 * the result count, and the exact row values. The helper tests fix how JSON values and criteria
 * become query text.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WindowsApplication1.Tests
{
    public class SearchTests
    {
        [Fact]
        public void CriteriaGiveExactlyTheMatchingFilesOldestFirst()
        {
            using (Driver driver = new Driver())
            {
                driver.Add("sub/REPORT2.txt", 10, 2021);
                driver.Add("report.txt", 1234, 2020);
                driver.Add("report.md", 10, 2020);
                driver.Add("report3.txt", 3000, 2020);
                driver.Add("summary.txt", 10, 2020);
                driver.Add("report.txt.d", -1, 2020);
                // Only report.txt (1234 bytes) and sub/REPORT2.txt (10 bytes) meet name, txt
                // extension and 5..2000 size; report.md, report3.txt (3000), summary.txt and
                // report.txt.d each fail one criterion.
                string query = "{\"name\":\"report\",\"extension\":\"txt\",\"size\":[5,2000],\"__target\":true}";

                DataTable table = driver.Search(query);

                Assert.Equal(query + " - 2 Results", driver.Form.Text);
                // The 2020 file precedes the 2021 one, and REPORT2.txt shows that name matching
                // ignores case.
                Assert.Equal(new[] { "report.txt", "REPORT2.txt" }, table.Rows.Cast<DataRow>().Select(row => (string)row["名称"]));
                DataRow first = table.Rows[0];
                // Here 1234 shows as 1,234, time as yyyy/MM/dd HH:mm:ss, flags as × or √, run
                // count as uint 0, last-opened as DBNull.
                Assert.Equal(new object[] { "txt", driver.Root, "1,234", "2020/06/01 00:00:00", (uint)0, DBNull.Value, "", "×", "√" },
                             new[] { "扩展名", "路径", "大小", "修改时间", "运行次数", "最近打开时间", "文件列表名", "Directory", "Normal" }.Select(column => first[column]));
                // 路径 holds the containing folder, not the file's own path.
                Assert.Equal(Path.Combine(driver.Root, "sub"), table.Rows[1]["路径"]);
            }
        }

        [Fact]
        public void NothingFoundGivesZeroResultsAndAnEmptyGrid()
        {
            using (Driver driver = new Driver())
            {
                driver.Add("report.txt", 10, 2020);
                // A first search that finds a row lets the next check prove that the table is
                // cleared between searches.
                Assert.Equal(1, driver.Search("{\"name\":\"report\",\"__target\":true}").Rows.Count);

                string query = "{\"name\":\"missing\",\"__target\":true}";
                Assert.Empty(driver.Search(query).Rows);
                Assert.Equal(query + " - 0 Results", driver.Form.Text);
            }
        }

        /// <summary>
        /// Three values give a range of the first two. JObject.Parse reads the ISO string as a Date
        /// token, which, like an empty array or null, yields null.
        /// </summary>
        [Theory]
        [InlineData("100", "100")]
        [InlineData("[7]", "7")]
        [InlineData("[100, 200, 300]", "100..200")]
        [InlineData("[]", null)]
        [InlineData("null", null)]
        [InlineData("\"2024-01-01T00:00:00\"", null)]
        public void FormatParameterLeavesOutEmptyNullAndDateValues(string json, string expected)
        {
            using (Driver driver = new Driver())
                Assert.Equal(expected, driver.Call(driver.Form, "formatParameter", JObject.Parse("{\"v\":" + json + "}")["v"]));
        }

        /// <summary>
        /// Terms follow name, size, ext order, each with a trailing space, and an empty run_count
        /// is omitted; true attribute letters are sorted; attributes beside children add D.
        /// </summary>
        [Theory]
        [InlineData("{\"name\":\"abc\",\"size\":[100,200],\"extension\":\"txt\",\"run_count\":[]}", "abc size:100..200 ext:txt ")]
        [InlineData("{\"attributes\":{\"Virtual\":true,\"ReadOnly\":false,\"Hidden\":true,\"Archive\":true}}", "attrib:AHV ")]
        [InlineData("{\"attributes\":{},\"children\":[{}]}", "attrib:D ")]
        [InlineData("{\"name\":\"x\",\"children\":[{}]}", "x ")]
        public void GetSearchWritesTermsAndAttributeLettersInOrder(string json, string expected)
        {
            using (Driver driver = new Driver())
                Assert.Equal(expected, driver.Call(driver.Form, "getSearch", JObject.Parse(json)));
        }
    }
}
