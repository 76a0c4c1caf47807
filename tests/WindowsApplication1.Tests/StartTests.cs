/*
 * Checks the main window's starting layout with no search run, and how the hint label reacts to
 * focus. The grid is expected to have 32 columns, each with a tooltip, with the fourth
 * right-aligned and the last centred.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WindowsApplication1.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsHintButtonAndGridWithTips()
        {
            using (Driver driver = new Driver())
            {
                DataGridView grid = driver.Field<DataGridView>("dataGridView1");
                Assert.Equal(32, grid.Columns.Count);
                Assert.All(grid.Columns.Cast<DataGridViewColumn>(), column => Assert.NotEmpty(column.ToolTipText));
                Assert.Equal(DataGridViewContentAlignment.MiddleRight, grid.Columns[3].DefaultCellStyle.Alignment);
                Assert.Equal(DataGridViewContentAlignment.MiddleCenter, grid.Columns[31].DefaultCellStyle.Alignment);
                Assert.Contains("__target", driver.Field<Label>("label1").Text);
                Assert.Equal("Search", driver.Field<Button>("button1").Text);
            }
        }

        [Fact]
        public void HintHidesOnFocusAndReturnsOnlyWhenTheBoxIsLeftEmpty()
        {
            using (Driver driver = new Driver())
            {
                // Show comes first, because Visible reports false for any control on a hidden
                // form.
                driver.Form.Show();
                TextBox box = driver.Field<TextBox>("textBox1");
                Label hint = driver.Field<Label>("label1");
                // OnEnter and OnLeave are invoked directly, so the focus handlers run without real
                // keyboard focus.
                driver.Call(box, "OnEnter", EventArgs.Empty);
                Assert.False(hint.Visible);
                driver.Call(box, "OnLeave", EventArgs.Empty);
                Assert.True(hint.Visible);
                box.Text = "{}";
                // With text in the box, leaving it keeps the hint hidden.
                driver.Call(box, "OnLeave", EventArgs.Empty);
                Assert.False(hint.Visible);
            }
        }
    }
}
