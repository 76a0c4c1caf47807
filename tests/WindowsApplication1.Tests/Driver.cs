using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsApplication1.Tests
{
    /// <summary>
    /// Reaches Form1's private members as the program's own events would, and lays out a folder
    /// tree for the Everything64.dll stand-in to search (EVERYTHING_ROOT points at it).
    /// </summary>
    internal sealed class Driver : IDisposable
    {
        public readonly Form1 Form = new Form1();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "search-" + Guid.NewGuid().ToString("N"));

        public Driver()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("EVERYTHING_ROOT", Root);
        }

        public T Field<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public object Call(object target, string name, params object[] arguments)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
        }

        public DataTable Search(string query)
        {
            Field<TextBox>("textBox1").Text = query;
            Call(Form, "button1_Click", Form, EventArgs.Empty);
            return Field<DataTable>("table");
        }

        /// <summary>Writes a file of size bytes, or a folder where size is negative.</summary>
        public void Add(string relativePath, int size, int year)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(0 > size ? path : Path.GetDirectoryName(path));
            if (0 <= size)
                File.WriteAllBytes(path, new byte[size]);
            Directory.SetLastWriteTime(path, new DateTime(year, 6, 1));
        }

        public void Dispose()
        {
            Form.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
