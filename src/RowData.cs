/*
 * Holds the values for one row describing a file or folder, each kept in a private field behind a
 * read-write property that stores and returns it unchanged, with no validation.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Jint;
using Newtonsoft.Json;

namespace WindowsApplication1
{
	internal class RowData
	{
		private string name;

		private string extension;

		private string path;

		/// <summary>
		/// Timestamps are raw long values with no unit or conversion applied here, so producers and
		/// consumers must agree on their encoding.
		/// </summary>
		private long dateModified;

		private long dateCreated;

		private long dateAccessed;

		/// <summary>
		/// Attribute flags stay one unsigned value; nothing here decodes the individual bits.
		/// </summary>
		private uint attributes;

		private long size;

		private uint runCount;

		private long dateRun;

		/// <summary>
		/// A single string, not a collection; nothing initialises it, so it is null until set.
		/// </summary>
		private string filelist;

		/// <summary>
		/// Nothing here ties this flag to Extension or Size.
		/// </summary>
		private bool folder;

		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		public string Extension
		{
			get { return this.extension; }
			set { this.extension = value; }
		}

		public string Path
		{
			get { return this.path; }
			set { this.path = value; }
		}

		public long DateModified
		{
			get { return this.dateModified; }
			set { this.dateModified = value; }
		}

		public long DateCreated
		{
			get { return this.dateCreated; }
			set { this.dateCreated = value; }
		}

		public long DateAccessed
		{
			get { return this.dateAccessed; }
			set { this.dateAccessed = value; }
		}

		public uint Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		public long Size
		{
			get { return this.size; }
			set { this.size = value; }
		}

		public uint RunCount
		{
			get { return this.runCount; }
			set { this.runCount = value; }
		}

		public long DateRun
		{
			get { return this.dateRun; }
			set { this.dateRun = value; }
		}

		public string Filelist
		{
			get { return this.filelist; }
			set { this.filelist = value; }
		}

		public bool Folder
		{
			get { return this.folder; }
			set { this.folder = value; }
		}
	}
}
