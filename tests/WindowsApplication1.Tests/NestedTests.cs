/*
 * Checks nested queries, in which a JSON object's children array works together with its parent
 * folder, by running Driver.Search over a temporary folder tree. The __target flag marks which
 * level's matches become rows. A child target returns files inside matching folders. A parent
 * target returns only the folders whose children all find something. Results are compared as
 * sorted full paths, so row order does not matter.
 */
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace WindowsApplication1.Tests
{
    public class NestedTests
    {
        /// <summary>
        /// Three folders named proj, the newest checked first; only a and b hold x.txt.
        /// </summary>
        private static Driver threeProjects()
        {
            Driver driver = new Driver();
            driver.Add("a/proj/x.txt", 1, 2020);
            driver.Add("b/proj/x.txt", 1, 2020);
            driver.Add("c/proj/y.txt", 1, 2020);
            // Folder years are set after the files inside them exist, so the last-write order a
            // 2022, b 2021, c 2020 holds when the search starts.
            driver.Add("c/proj", -1, 2020);
            driver.Add("b/proj", -1, 2021);
            driver.Add("a/proj", -1, 2022);
            return driver;
        }

        private static string[] paths(DataTable table)
        {
            // Joins the 路径 (folder) and 名称 (name) columns into full paths and sorts them, so the
            // assertions are independent of the grid's own ordering.
            return table.Rows.Cast<DataRow>().Select(row => Path.Combine((string)row["路径"], (string)row["名称"])).OrderBy(path => path).ToArray();
        }

        [Fact]
        public void ChildTargetGivesTheChildFilesOfEveryMatchingFolder()
        {
            using (Driver driver = threeProjects())
            {
                // Only x.txt is the target, so c/proj, which holds just y.txt, adds no row even
                // though its name matches.
                DataTable table = driver.Search("{\"name\":\"proj\",\"attributes\":{},\"children\":[{\"name\":\"x.txt\",\"__target\":true}]}");
                Assert.Equal(new[] { Path.Combine(driver.Root, "a/proj/x.txt"), Path.Combine(driver.Root, "b/proj/x.txt") }, paths(table));
            }
        }

        [Fact]
        public void ParentTargetKeepsOnlyTheFoldersWhereEveryChildFindsSomething()
        {
            using (Driver driver = threeProjects())
            {
                // c/proj matches the name, but its x.txt child finds nothing, so that folder is
                // dropped.
                DataTable table = driver.Search("{\"name\":\"proj\",\"__target\":true,\"children\":[{\"name\":\"x.txt\"}]}");
                Assert.Equal(new[] { Path.Combine(driver.Root, "a/proj"), Path.Combine(driver.Root, "b/proj") }, paths(table));
            }
        }

        [Fact]
        public void FolderWithASpaceInItsNameIsSearchedAsOnePath()
        {
            using (Driver driver = new Driver())
            {
                driver.Add("my proj/x.txt", 1, 2020);
                // The parent folder's name contains a space, and the single expected row shows
                // that its whole path was used.
                DataTable table = driver.Search("{\"name\":\"proj\",\"children\":[{\"name\":\"x.txt\",\"__target\":true}]}");
                Assert.Equal(new[] { Path.Combine(driver.Root, "my proj/x.txt") }, paths(table));
            }
        }

        [Fact]
        public void ChildPathLimitsTheParentToThatFolder()
        {
            using (Driver driver = threeProjects())
            {
                // The child's path field names b/proj, so only b is expected back, even though
                // a/proj also holds x.txt.
                string query = "{\"name\":\"proj\",\"__target\":true,\"children\":[{\"name\":\"x.txt\",\"path\":\"" + Path.Combine(driver.Root, "b/proj") + "\"}]}";
                Assert.Equal(new[] { Path.Combine(driver.Root, "b/proj") }, paths(driver.Search(query)));
            }
        }
    }
}
