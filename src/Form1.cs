/*
 * Turns a JSON query typed into the text box into searches through the Everything64.dll API, and
 * shows the matching files and folders in a grid bound to a DataTable. The constructor builds and
 * binds the table, then styles its columns. Each click clears the table, parses the JSON and
 * passes it to searchOnce. searchOnce turns one JSON level into a query string through getSearch
 * and formatParameter, runs it, and recurses into "children" for every folder hit, with each child
 * scoped to that folder. Rows from levels marked "__target" are collected, and fillTable formats
 * them into the table. The DLL calls pass no handle, so the query and its results live inside the
 * DLL between calls, and each search sets them all again before it queries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Jint;
using Newtonsoft.Json.Linq;

namespace WindowsApplication1
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Order matters here. InitializeComponent creates the controls before any handler is
        /// attached to them. The table is bound before alignTableCell and addTableHeaderTips run,
        /// because both index the grid's columns by position.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // label1 sits over the text box as a placeholder. Enter hides it, Leave shows it again
            // only when the box is empty, and clicking it moves the focus into the box.
            textBox1.Enter += new EventHandler(textBox1_Enter);
            textBox1.Leave += new EventHandler(textBox1_Leave);
            label1.MouseClick += new MouseEventHandler(label1_MouseClick);
            dataGridView1.DataSource = createTable();
            createJavaScriptRunTime();
            alignTableCell();
            addTableHeaderTips();
        }

        /// <summary>
        /// Hides the placeholder as soon as the box gets focus, even if it is still empty.
        /// </summary>
        private void textBox1_Enter(object sender, EventArgs e)
        {
            label1.Visible = false;
        }

        /// <summary>
        /// Any text at all, even a single space, keeps the placeholder hidden; only a length of
        /// zero shows it again.
        /// </summary>
        private void textBox1_Leave(object sender, EventArgs e)
        {
            if (0 < textBox1.Text.Length)
                label1.Visible = false;
            else
                label1.Visible = true;
        }

        /// <summary>
        /// Focus raises Enter on the text box, which hides the label, so the click behaves like a
        /// click into the box.
        /// </summary>
        private void label1_MouseClick(object sender, MouseEventArgs e)
        {
            textBox1.Focus();
        }

        /// <summary>
        /// The single backing table for the grid. It is created once, and each search clears and
        /// refills its rows.
        /// </summary>
        private DataTable table;

        /// <summary>
        /// Defines 32 columns in a fixed order. fillTable's row arrays, addTableHeaderTips' tooltip
        /// array and alignTableCell's indices all follow this order by position, so inserting or
        /// moving a column means changing all of them. Every column is a string except run count,
        /// which is uint, so the grid sorts sizes and dates as text.
        /// </summary>
        private DataTable createTable()
        {
            table = new DataTable();
            table.Columns.Add("名称", typeof(string));
            table.Columns.Add("扩展名", typeof(string));
            table.Columns.Add("路径", typeof(string));
            table.Columns.Add("大小", typeof(string));
            table.Columns.Add("修改时间", typeof(string));
            table.Columns.Add("创建时间", typeof(string));
            table.Columns.Add("访问时间", typeof(string));
            table.Columns.Add("运行次数", typeof(uint));
            table.Columns.Add("最近打开时间", typeof(string));
            table.Columns.Add("文件列表名", typeof(string));
            // Index 10 onward holds one column per file attribute flag, each filled with √ or × by
            // fillTable.
            table.Columns.Add("ReadOnly", typeof(string));
            table.Columns.Add("Hidden", typeof(string));
            table.Columns.Add("System", typeof(string));
            table.Columns.Add("Directory", typeof(string));
            table.Columns.Add("Archive", typeof(string));
            table.Columns.Add("Device", typeof(string));
            table.Columns.Add("Normal", typeof(string));
            table.Columns.Add("Temporary", typeof(string));
            table.Columns.Add("SparseFile", typeof(string));
            table.Columns.Add("ReparsePoint", typeof(string));
            table.Columns.Add("Compressed", typeof(string));
            table.Columns.Add("Offline", typeof(string));
            table.Columns.Add("NotContentIndexed", typeof(string));
            table.Columns.Add("Encrypted", typeof(string));
            table.Columns.Add("IntegrityStream", typeof(string));
            table.Columns.Add("Virtual", typeof(string));
            table.Columns.Add("NoScrubData", typeof(string));
            table.Columns.Add("EA", typeof(string));
            table.Columns.Add("Pinned", typeof(string));
            table.Columns.Add("Unpinned", typeof(string));
            table.Columns.Add("RecallOnOpen", typeof(string));
            table.Columns.Add("RecallOnDataAccess", typeof(string));
            return table;
        }

        /// <summary>
        /// These mirror the DLL's error codes, request flags, sort codes and machine identifiers.
        /// searchOnce combines request flags into one mask and passes one sort code.
        /// </summary>
        private const int MAX_PATH = 260;
        private const int EVERYTHING_OK = 0;
        private const int EVERYTHING_ERROR_MEMORY = 1;
        private const int EVERYTHING_ERROR_IPC = 2;
        private const int EVERYTHING_ERROR_REGISTERCLASSEX = 3;
        private const int EVERYTHING_ERROR_CREATEWINDOW = 4;
        private const int EVERYTHING_ERROR_CREATETHREAD = 5;
        private const int EVERYTHING_ERROR_INVALIDINDEX = 6;
        private const int EVERYTHING_ERROR_INVALIDCALL = 7;
        /// <summary>
        /// Each request flag is a single bit, so several can be ORed into one mask, e.g. FILE_NAME
        /// | PATH = 0x3.
        /// </summary>
        private const int EVERYTHING_REQUEST_FILE_NAME = 0x00000001;
        private const int EVERYTHING_REQUEST_PATH = 0x00000002;
        private const int EVERYTHING_REQUEST_FULL_PATH_AND_FILE_NAME = 0x00000004;
        private const int EVERYTHING_REQUEST_EXTENSION = 0x00000008;
        private const int EVERYTHING_REQUEST_SIZE = 0x00000010;
        private const int EVERYTHING_REQUEST_DATE_CREATED = 0x00000020;
        private const int EVERYTHING_REQUEST_DATE_MODIFIED = 0x00000040;
        private const int EVERYTHING_REQUEST_DATE_ACCESSED = 0x00000080;
        private const int EVERYTHING_REQUEST_ATTRIBUTES = 0x00000100;
        private const int EVERYTHING_REQUEST_FILE_LIST_FILE_NAME = 0x00000200;
        private const int EVERYTHING_REQUEST_RUN_COUNT = 0x00000400;
        private const int EVERYTHING_REQUEST_DATE_RUN = 0x00000800;
        private const int EVERYTHING_REQUEST_DATE_RECENTLY_CHANGED = 0x00001000;
        private const int EVERYTHING_REQUEST_HIGHLIGHTED_FILE_NAME = 0x00002000;
        private const int EVERYTHING_REQUEST_HIGHLIGHTED_PATH = 0x00004000;
        private const int EVERYTHING_REQUEST_HIGHLIGHTED_FULL_PATH_AND_FILE_NAME = 0x00008000;
        /// <summary>
        /// Sort values are plain codes rather than bits, so only one can be passed to
        /// Everything_SetSort at a time.
        /// </summary>
        private const int EVERYTHING_SORT_NAME_ASCENDING = 1;
        private const int EVERYTHING_SORT_NAME_DESCENDING = 2;
        private const int EVERYTHING_SORT_PATH_ASCENDING = 3;
        private const int EVERYTHING_SORT_PATH_DESCENDING = 4;
        private const int EVERYTHING_SORT_SIZE_ASCENDING = 5;
        private const int EVERYTHING_SORT_SIZE_DESCENDING = 6;
        private const int EVERYTHING_SORT_EXTENSION_ASCENDING = 7;
        private const int EVERYTHING_SORT_EXTENSION_DESCENDING = 8;
        private const int EVERYTHING_SORT_TYPE_NAME_ASCENDING = 9;
        private const int EVERYTHING_SORT_TYPE_NAME_DESCENDING = 10;
        private const int EVERYTHING_SORT_DATE_CREATED_ASCENDING = 11;
        private const int EVERYTHING_SORT_DATE_CREATED_DESCENDING = 12;
        private const int EVERYTHING_SORT_DATE_MODIFIED_ASCENDING = 13;
        private const int EVERYTHING_SORT_DATE_MODIFIED_DESCENDING = 14;
        private const int EVERYTHING_SORT_ATTRIBUTES_ASCENDING = 15;
        private const int EVERYTHING_SORT_ATTRIBUTES_DESCENDING = 16;
        private const int EVERYTHING_SORT_FILE_LIST_FILENAME_ASCENDING = 17;
        private const int EVERYTHING_SORT_FILE_LIST_FILENAME_DESCENDING = 18;
        private const int EVERYTHING_SORT_RUN_COUNT_ASCENDING = 19;
        private const int EVERYTHING_SORT_RUN_COUNT_DESCENDING = 20;
        private const int EVERYTHING_SORT_DATE_RECENTLY_CHANGED_ASCENDING = 21;
        private const int EVERYTHING_SORT_DATE_RECENTLY_CHANGED_DESCENDING = 22;
        private const int EVERYTHING_SORT_DATE_ACCESSED_ASCENDING = 23;
        private const int EVERYTHING_SORT_DATE_ACCESSED_DESCENDING = 24;
        private const int EVERYTHING_SORT_DATE_RUN_ASCENDING = 25;
        private const int EVERYTHING_SORT_DATE_RUN_DESCENDING = 26;
        private const int EVERYTHING_TARGET_MACHINE_X86 = 1;
        private const int EVERYTHING_TARGET_MACHINE_X64 = 2;
        private const int EVERYTHING_TARGET_MACHINE_ARM = 3;

        /// <summary>
        /// CharSet.Unicode sends the query as UTF-16 to the wide-character entry point.
        /// </summary>
        [DllImport("Everything64.dll", CharSet = CharSet.Unicode)]
        public static extern UInt32 Everything_SetSearchW(String lpSearchString);

        [DllImport("Everything64.dll")]
        public static extern void Everything_SetMatchPath(Boolean bEnable);

        [DllImport("Everything64.dll")]
        public static extern void Everything_SetMatchCase(Boolean bEnable);

        [DllImport("Everything64.dll")]
        public static extern void Everything_SetMatchWholeWord(Boolean bEnable);

        [DllImport("Everything64.dll")]
        public static extern void Everything_SetRegex(Boolean bEnable);

        [DllImport("Everything64.dll")]
        public static extern void Everything_SetMax(UInt32 dwMax);

        [DllImport("Everything64.dll")]
        public static extern void Everything_SetOffset(UInt32 dwOffset);

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_GetMatchPath();

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_GetMatchCase();

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_GetMatchWholeWord();

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_GetRegex();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetMax();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetOffset();

        /// <summary>
        /// Entry points that hand back text return an IntPtr, which callers copy into a managed
        /// string with Marshal.PtrToStringUni.
        /// </summary>
        [DllImport("Everything64.dll")]
        public static extern IntPtr Everything_GetSearchW();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetLastError();

        /// <summary>
        /// Passing true makes the call wait for the results. It returns false on failure, and
        /// Everything_GetLastError then gives a code such as those in the EVERYTHING_ERROR
        /// constants.
        /// </summary>
        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_QueryW(Boolean bWait);

        [DllImport("Everything64.dll")]
        public static extern void Everything_SortResultsByPath();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetNumFileResults();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetNumFolderResults();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetNumResults();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetTotFileResults();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetTotFolderResults();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetTotResults();

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_IsVolumeResult(UInt32 nIndex);

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_IsFolderResult(UInt32 nIndex);

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_IsFileResult(UInt32 nIndex);

        [DllImport("Everything64.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr Everything_GetResultPath(UInt32 nIndex);

        /// <summary>
        /// Writes into a caller-supplied StringBuilder of at most nMaxCount characters instead of
        /// returning a pointer.
        /// </summary>
        [DllImport("Everything64.dll", CharSet = CharSet.Unicode)]
        public static extern void Everything_GetResultFullPathName(UInt32 nIndex, StringBuilder lpString, UInt32 nMaxCount);

        [DllImport("Everything64.dll")]
        public static extern void Everything_Reset();

        [DllImport("Everything64.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr Everything_GetResultFileName(UInt32 nIndex);

        [DllImport("Everything64.dll")]
        public static extern void Everything_SetSort(UInt32 dwSortType);

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetSort();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetResultListSort();

        [DllImport("Everything64.dll")]
        public static extern void Everything_SetRequestFlags(UInt32 dwRequestFlags);

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetRequestFlags();

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetResultListRequestFlags();

        [DllImport("Everything64.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr Everything_GetResultExtension(UInt32 nIndex);

        /// <summary>
        /// The size and date getters fill an Int64 through an out parameter and return a success
        /// flag. The dates are FILETIME values, which fillTable converts with
        /// DateTime.FromFileTime.
        /// </summary>
        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_GetResultSize(UInt32 nIndex, out Int64 lpFileSize);

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_GetResultDateCreated(UInt32 nIndex, out Int64 lpFileTime);

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_GetResultDateModified(UInt32 nIndex, out Int64 lpFileTime);

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_GetResultDateAccessed(UInt32 nIndex, out Int64 lpFileTime);

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetResultAttributes(UInt32 nIndex);

        [DllImport("Everything64.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr Everything_GetResultFileListFileName(UInt32 nIndex);

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetResultRunCount(UInt32 nIndex);

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_GetResultDateRun(UInt32 nIndex, out Int64 lpFileTime);

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_GetResultDateRecentlyChanged(UInt32 nIndex, out Int64 lpFileTime);

        [DllImport("Everything64.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr Everything_GetResultHighlightedFileName(UInt32 nIndex);

        [DllImport("Everything64.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr Everything_GetResultHighlightedPath(UInt32 nIndex);

        [DllImport("Everything64.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr Everything_GetResultHighlightedFullPathAndFileName(UInt32 nIndex);

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_GetRunCountFromFileName(String lpFileName);

        [DllImport("Everything64.dll")]
        public static extern Boolean Everything_SetRunCountFromFileName(String lpFileName, UInt32 dwRunCount);

        [DllImport("Everything64.dll")]
        public static extern UInt32 Everything_IncRunCountFromFileName(String lpFileName);

        /// <summary>
        /// Creates the Jint JavaScript engine and keeps it in the engine field.
        /// </summary>
        private void createJavaScriptRunTime()
        {
            engine = new Engine();
        }

        private Engine engine;
        /// <summary>
        /// Column 3 is size and column 7 is run count in createTable's order, so both indices shift
        /// if columns are inserted before them.
        /// </summary>
        private void alignTableCell()
        {
            // Size and run count read best right-aligned; the √/× attribute columns from index 10
            // on are centered.
            dataGridView1.Columns[3].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridView1.Columns[7].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            for (int column = 10; column < dataGridView1.Columns.Count; ++column)
                dataGridView1.Columns[column].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// Entry i of this array becomes the tooltip of column i. The first ten repeat the header
        /// names, and the rest describe each attribute flag. It has 32 entries, one per column; an
        /// entry past the last grid column would make the indexer below throw.
        /// </summary>
        private void addTableHeaderTips()
        {
            string[] columns = new string[]
            {
                "名称",
                "扩展名",
                "路径",
                "大小",
                "修改时间",
                "创建时间",
                "访问时间",
                "运行次数",
                "最近打开时间",
                "文件列表名",
                "只读文件。 应用程序可以读取文件，但不能写入或删除该文件。 在目录上不遵循此属性。 有关详细信息，请参阅 无法在 Windows Server 2003、Windows XP、Windows Vista 或 Windows 7 中查看或更改文件夹的只读或系统属性。",
                "文件或目录处于隐藏状态。 它不包括在普通目录列表中。",
                "操作系统使用其中的一部分或独占使用的文件或目录。",
                "标识目录的句柄。",
                "作为存档文件或目录的文件或目录。 应用程序通常使用此属性来标记要备份或删除的文件。",
                "此值保留供系统使用。",
                "未设置其他属性的文件。 此属性仅在单独使用时才有效。",
                "用于临时存储的文件。 如果有足够的缓存内存可用，文件系统会避免将数据写回到大容量存储，因为通常情况下，应用程序在句柄关闭后会删除临时文件。 在这种情况下，系统可以完全避免写入数据。 否则，在句柄关闭后写入数据。",
                "是稀疏文件的文件。",
                "具有关联的重新分析点的文件或目录，或作为符号链接的文件。",
                "压缩的文件或目录。 对于文件，将压缩该文件中的所有数据。 对于目录，压缩是新建文件和子目录的默认设置。",
                "文件的数据不会立即可用。 此属性指示文件数据以物理方式移动到脱机存储。 此属性由远程存储（分层存储管理软件）使用。 应用程序不应随意更改此属性。",
                "内容索引服务不会为文件或目录编制索引。",
                "加密的文件或目录。 对于文件，文件中的所有数据流都已加密。 对于目录，加密是新创建的文件和子目录的默认加密。",
                "目录或用户数据流配置了完整性 (仅在 ReFS 卷) 上受支持。 它不包括在普通目录列表中。 如果文件已重命名，完整性设置将一直保留。 如果复制了某个文件，则如果源文件或目标目录设置了完整性，则目标文件将具有完整性设置。\r\nWindows Server 2008 R2、Windows 7、Windows Server 2008、Windows Vista、Windows Server 2003 和 Windows XP：在Windows Server 2012之前，不支持此标志。",
                "此值保留供系统使用。",
                "后台数据完整性扫描程序不读取的用户数据流 (AKA 清理器) 。 在目录上设置时，它仅提供继承。 此标志仅在 存储空间 和 ReFS 卷上受支持。 它不包括在普通目录列表中。\r\nWindows Server 2008 R2、Windows 7、Windows Server 2008、Windows Vista、Windows Server 2003 和 Windows XP：在Windows 8和Windows Server 2012之前，不支持此标志。",
                "具有扩展属性的文件或目录。\r\n\r\n重要： 此常量仅供内部使用。",
                "此属性指示用户意图，即即使未主动访问文件或目录，也应在本地保持完全存在。 此属性用于分层存储管理软件。",
                "此属性指示，除非主动访问文件或目录，否则不应在本地完全存在。 此属性用于分层存储管理软件。",
                "此属性仅出现在目录枚举类 (FILE_DIRECTORY_INFORMATION、FILE_BOTH_DIR_INFORMATION等) 中。 设置此属性时，这意味着文件或目录在本地系统上没有物理表示形式;项是虚拟的。 打开该项目的成本将比平常要高，例如，它会导致至少从远程存储中提取其中一部分。",
                "如果设置了此属性，则意味着文件或目录在本地未完全存在。 对于表示并非所有数据都位于本地存储 (的文件，例如，它可能稀疏，某些数据仍位于远程存储) 中。 对于目录，这意味着某些目录内容正在从另一个位置虚拟化。 读取文件/枚举目录的成本将比平常要高，例如，这会导致至少从远程存储中提取一些文件/目录内容。 只有内核模式调用方可以设置此位。\r\n\r\n文件系统微型筛选器低于 180000 – 189999高度范围 (FSFilter HSM 加载顺序组) 不得对设置了此属性的文件发出目标缓存读取或写入。 这可能会导致缓存污染和潜在的文件损坏。 有关详细信息，请参阅 处理占位符。",
            };
            for (int column = 0; column < columns.Length; ++column)
                dataGridView1.Columns[column].ToolTipText = columns[column];
        }

        /// <summary>
        /// Builds one level's query string from the JSON fields. Each term ends with a space, and
        /// absent or null fields add nothing. For example {"name":"*.txt","size":[1,100]} gives
        /// "*.txt size:1..100 ". An object with none of these fields gives an empty string.
        /// </summary>
        private string getSearch(JObject obj)
        {
            string search = "";
            if (null != obj["name"] && JTokenType.Null != obj["name"].Type)
                search += obj["name"] + " ";
            // The path is quoted so a folder name with spaces stays one term. For a child level,
            // searchOnce has already replaced this field with the parent folder's full path.
            if (null != obj["path"] && JTokenType.Null != obj["path"].Type)
                search += "parent:\"" + obj["path"] + "\" ";
            // Size, the three dates and run count go through formatParameter, which accepts either
            // a single value or a [low, high] pair and returns null when the field is absent.
            string size = formatParameter(obj["size"]);
            if (null != size)
                search += "size:" + size + " ";
            if (null != obj["extension"] && JTokenType.Null != obj["extension"].Type)
                search += "ext:" + obj["extension"] + " ";
            string modified = formatParameter(obj["date_modified"]);
            if (null != modified)
                search += "dm:" + modified + " ";
            string created = formatParameter(obj["date_created"]);
            if (null != created)
                search += "dc:" + created + " ";
            string accessed = formatParameter(obj["date_accessed"]);
            if (null != accessed)
                search += "da:" + accessed + " ";
            string runcount = formatParameter(obj["run_count"]);
            if (null != runcount)
                search += "runcount:" + runcount + " ";
            // Appends one letter per attribute set to true, in a fixed order. For example
            // {"Hidden":true,"System":true} gives "attrib:HS ". Keys that are missing, null or
            // false add no letter, so an object with none true leaves "attrib: " alone.
            if (null != obj["attributes"] && JTokenType.Null != obj["attributes"].Type)
            {
                search += "attrib:";
                if (null != obj["attributes"]["Archive"] && JTokenType.Null != obj["attributes"]["Archive"].Type && (bool)obj["attributes"]["Archive"])
                    search += "A";
                if (null != obj["attributes"]["Compressed"] && JTokenType.Null != obj["attributes"]["Compressed"].Type && (bool)obj["attributes"]["Compressed"])
                    search += "C";
                if (null != obj["attributes"]["Device"] && JTokenType.Null != obj["attributes"]["Device"].Type && (bool)obj["attributes"]["Device"])
                    search += "D";
                // When this level has an attributes object and a non-empty children array, D is
                // added, so the level matches directories, which are the only rows searchOnce
                // recurses into.
                if (null != obj["children"] && JTokenType.Array == obj["children"].Type && 0 < obj["children"].Count())
                    search += "D";
                if (null != obj["attributes"]["Encrypted"] && JTokenType.Null != obj["attributes"]["Encrypted"].Type && (bool)obj["attributes"]["Encrypted"])
                    search += "E";
                if (null != obj["attributes"]["Hidden"] && JTokenType.Null != obj["attributes"]["Hidden"].Type && (bool)obj["attributes"]["Hidden"])
                    search += "H";
                if (null != obj["attributes"]["IntegrityStream"] && JTokenType.Null != obj["attributes"]["IntegrityStream"].Type && (bool)obj["attributes"]["IntegrityStream"])
                    search += "I";
                if (null != obj["attributes"]["ReparsePoint"] && JTokenType.Null != obj["attributes"]["ReparsePoint"].Type && (bool)obj["attributes"]["ReparsePoint"])
                    search += "L";
                if (null != obj["attributes"]["Normal"] && JTokenType.Null != obj["attributes"]["Normal"].Type && (bool)obj["attributes"]["Normal"])
                    search += "N";
                if (null != obj["attributes"]["Offline"] && JTokenType.Null != obj["attributes"]["Offline"].Type && (bool)obj["attributes"]["Offline"])
                    search += "O";
                if (null != obj["attributes"]["Pinned"] && JTokenType.Null != obj["attributes"]["Pinned"].Type && (bool)obj["attributes"]["Pinned"])
                    search += "P";
                if (null != obj["attributes"]["ReadOnly"] && JTokenType.Null != obj["attributes"]["ReadOnly"].Type && (bool)obj["attributes"]["ReadOnly"])
                    search += "R";
                if (null != obj["attributes"]["System"] && JTokenType.Null != obj["attributes"]["System"].Type && (bool)obj["attributes"]["System"])
                    search += "S";
                if (null != obj["attributes"]["Temporary"] && JTokenType.Null != obj["attributes"]["Temporary"].Type && (bool)obj["attributes"]["Temporary"])
                    search += "T";
                if (null != obj["attributes"]["Virtual"] && JTokenType.Null != obj["attributes"]["Virtual"].Type && (bool)obj["attributes"]["Virtual"])
                    search += "V";
                search += " ";
            }
            return search;
        }

        /// <summary>
        /// Runs one level of the query tree and recurses into "children". It returns null when no
        /// row of this level survives, and the caller treats that as a failed match. A non-null
        /// list may still be empty: rows matched, but this level lacks "__target" and its children
        /// added nothing. A query that the DLL cannot run throws, with its error code.
        /// </summary>
        private List<RowData> searchOnce(JObject obj)
        {
            // Search string, request flags and sort are all set again on every call, because a
            // recursive call replaces the DLL's query and results.
            Everything_SetSearchW(getSearch(obj));
            Everything_SetRequestFlags(EVERYTHING_REQUEST_FILE_NAME |
                                       EVERYTHING_REQUEST_PATH |
                                       EVERYTHING_REQUEST_EXTENSION |
                                       EVERYTHING_REQUEST_DATE_ACCESSED |
                                       EVERYTHING_REQUEST_DATE_MODIFIED |
                                       EVERYTHING_REQUEST_DATE_CREATED |
                                       EVERYTHING_REQUEST_ATTRIBUTES |
                                       EVERYTHING_REQUEST_SIZE |
                                       EVERYTHING_REQUEST_RUN_COUNT |
                                       EVERYTHING_REQUEST_DATE_RUN |
                                       EVERYTHING_REQUEST_FILE_LIST_FILE_NAME |
                                       EVERYTHING_REQUEST_DATE_RECENTLY_CHANGED);

            // Results come back oldest-modified first, which sets the row order within each level.
            Everything_SetSort(EVERYTHING_SORT_DATE_MODIFIED_ASCENDING);
            if (!Everything_QueryW(true))
                throw new InvalidOperationException("Everything_QueryW failed with error " + Everything_GetLastError());
            // result collects the rows this level returns, from matching children and, with
            // "__target", from this level itself. rowDatas holds this level's own hits while they
            // are filtered.
            List<RowData> result = new List<RowData>();
            List<RowData> rowDatas = new List<RowData>();
            // Every hit is copied into managed RowData objects before the loop below recurses,
            // since a child search overwrites the DLL's result list.
            for (uint i = 0; i < Everything_GetNumResults(); ++i)
            {
                string name = Marshal.PtrToStringUni(Everything_GetResultFileName(i));
                string path = Marshal.PtrToStringUni(Everything_GetResultPath(i));
                string extension = Marshal.PtrToStringUni(Everything_GetResultExtension(i));
                Int64 dateModified;
                // The success flags of these getters are not checked; the out values are stored as
                // they are.
                Everything_GetResultDateModified(i, out dateModified);
                Int64 dateCreated;
                Everything_GetResultDateCreated(i, out dateCreated);
                Int64 dateAccessed;
                Everything_GetResultDateAccessed(i, out dateAccessed);
                uint attribute = Everything_GetResultAttributes(i);
                Int64 size;
                Everything_GetResultSize(i, out size);
                uint runCount = Everything_GetResultRunCount(i);
                Int64 dateRun;
                Everything_GetResultDateRun(i, out dateRun);
                string filelist = Marshal.PtrToStringUni(Everything_GetResultFileListFileName(i));
                RowData rowData = new RowData();
                rowData.Name = name;
                rowData.Extension = extension;
                rowData.Path = path;
                rowData.DateModified = dateModified;
                rowData.DateCreated = dateCreated;
                rowData.DateAccessed = dateAccessed;
                rowData.Attributes = attribute;
                rowData.Size = size;
                rowData.RunCount = runCount;
                rowData.DateRun = dateRun;
                rowData.Filelist = filelist;
                // Only rows flagged as folders can host child searches in the loop below.
                rowData.Folder = Everything_IsFolderResult(i);
                rowDatas.Add(rowData);
            }
            // The loop walks backward so that RemoveAt(i) shifts only rows already visited.
            for (int i = rowDatas.Count - 1; 0 <= i; --i)
            {
                RowData rowData = rowDatas[i];
                // Without a non-empty children array every row is kept, so a leaf level returns
                // all its hits.
                if (null != obj["children"] && JTokenType.Array == obj["children"].Type && 0 < obj["children"].Count())
                {
                    if (rowData.Folder)
                    {
                        // A child that names an explicit path keeps only the folder whose full
                        // path equals it, compared case-insensitively. For example, a row with
                        // Path "C:\Work" and Name "src" forms "C:\Work\src", which matches a child
                        // path of "c:\work\src". Children without a path accept every folder.
                        bool bMatch = true;
                        foreach (JToken one in obj["children"])
                        {
                            if (null != one["path"] && JTokenType.Null != one["path"].Type)
                            {
                                if (!Path.GetFullPath(rowData.Path + "\\" + rowData.Name)
                                        .Equals(one["path"].ToString(), StringComparison.OrdinalIgnoreCase))
                                {
                                    bMatch = false;
                                }
                            }
                        }

                        if (bMatch)
                        {
                            // Every child must return a non-null list for this folder to be kept.
                            // The first child that returns null discards the rows already gathered
                            // for the folder and stops checking the rest.
                            List<RowData> data = new List<RowData>();
                            // Each element must be a JSON object, because the typed foreach casts
                            // every element and throws on anything else. Each folder searches a
                            // copy of the child, so the next folder is checked against the child
                            // as written.
                            foreach (JObject child in obj["children"])
                            {
                                JObject one = (JObject)child.DeepClone();
                                if (null != one)
                                    one["path"] = new JValue(rowData.Path + "\\" + rowData.Name);
                                // The child's own children recurse further, so the depth of the
                                // search follows the nesting of the JSON.
                                List<RowData> find = searchOnce(one);
                                if (null != find)
                                {
                                    data.AddRange(find);
                                }
                                else
                                {
                                    data = null;
                                    break;
                                }
                            }

                            // A kept folder stays in rowDatas, and all its children's rows go into
                            // result. Because the loop runs backward, rows found under later
                            // folders come before those found under earlier ones.
                            if (null != data)
                                result.AddRange(data);
                            else
                                rowDatas.RemoveAt(i);
                        }
                        else
                        {
                            rowDatas.RemoveAt(i);
                        }
                    }
                    else
                    {
                        rowDatas.RemoveAt(i);
                    }
                }
            }
            // The level succeeds when any row survives the filter. Its own rows are added, after
            // its children's rows, only if "__target" is true. With no "__target" anywhere, the
            // root still returns an empty list rather than null.
            if (0 < rowDatas.Count)
            {
                if (null != obj["__target"] && JTokenType.Null != obj["__target"].Type && (bool)obj["__target"])
                    result.AddRange(rowDatas);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Converts a JSON value into query text, or null so the caller drops the term. An empty
        /// array gives null, a one-element array gives that element, and two or more give
        /// "first..second", with any further elements ignored. For example [10, 20] gives "10..20",
        /// and "big" gives "big".
        /// </summary>
        private string formatParameter(JToken jt)
        {
            if (null != jt)
            {
                switch (jt.Type)
                {
                    case JTokenType.None:
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        return null;
                    case JTokenType.Array:
                    {
                        int count = jt.Count();
                        if (count < 1)
                            return null;
                        else if (1 == count)
                            return jt[0].ToString();
                        else
                            return jt[0].ToString() + ".." + jt[1].ToString();
                    }
                    case JTokenType.Integer:
                    case JTokenType.Float:
                    case JTokenType.String:
                    case JTokenType.Boolean:
                        // Scalars are converted with Value<string>, so numbers and strings are
                        // written as text without JSON quotes.
                        return jt.Value<string>();
                    // These kinds give null, so the term is dropped rather than the search
                    // failing. With default settings JObject.Parse can read a date-like string as
                    // a Date token, and that value then lands here as well.
                    case JTokenType.Object:
                    case JTokenType.Constructor:
                    case JTokenType.Comment:
                    case JTokenType.Date:
                    case JTokenType.Bytes:
                    case JTokenType.Guid:
                    case JTokenType.Uri:
                    case JTokenType.TimeSpan:
                    default:
                        return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Clearing happens first, so old rows are gone even if parsing or the query then throws;
        /// neither exception is caught here. The title shows the query text and the row count, for
        /// example "... - 3 Results", and a null result shows 0.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            table.Rows.Clear();
            JObject obj = JObject.Parse(textBox1.Text);
            List<RowData> rowDatas = searchOnce(obj);
            if (null == rowDatas)
                this.Text = textBox1.Text + " - 0 Results";
            else
            {
                this.Text = textBox1.Text + " - " + rowDatas.Count.ToString() + " Results";
                fillTable(rowDatas);
            }

            // Column alignment and tooltips are applied again after the table has been refilled.
            alignTableCell();
            addTableHeaderTips();
        }

        /// <summary>
        /// Adds one table row per RowData in list order. The object array's positions must match
        /// createTable's column order.
        /// </summary>
        private void fillTable(List<RowData> aRowData)
        {
            foreach (RowData rd in aRowData)
            {
                // The local function captures the current row and shows √ when the flag's bit is
                // set. For example, Attributes 0x22 marks Hidden (0x2) and Archive (0x20) with √
                // and every other flag with ×.
                string attribute2String(FileAttribute fa)
                {
                    if ((rd.Attributes & Convert.ToUInt32(fa)) == 0)
                        return "×";
                    return "√";
                }

                // DateTime.FromFileTime turns each FILETIME value into local time.
                DateTime dModified = DateTime.FromFileTime(rd.DateModified);
                DateTime dCreated = DateTime.FromFileTime(rd.DateCreated);
                DateTime dAccessed = DateTime.FromFileTime(rd.DateAccessed);
                string dateRun;
                // Only values above -1 are converted; any negative last-run value leaves that cell
                // null.
                if (-1 < rd.DateRun)
                    dateRun = DateTime.FromFileTime(rd.DateRun).ToString("yyyy/MM/dd HH:mm:ss");
                else
                    dateRun = null;
                // Size is formatted with en-US grouping whatever the user's culture, so 1234567
                // becomes "1,234,567". In the date format, "/" and ":" are replaced by the current
                // culture's date and time separators.
                table.Rows.Add(new object[]
                {
                    rd.Name,
                    rd.Extension,
                    rd.Path,
                    rd.Size.ToString("N0", CultureInfo.CreateSpecificCulture("en-US")),
                    dModified.ToString("yyyy/MM/dd HH:mm:ss"),
                    dCreated.ToString("yyyy/MM/dd HH:mm:ss"),
                    dAccessed.ToString("yyyy/MM/dd HH:mm:ss"),
                    rd.RunCount,
                    dateRun,
                    rd.Filelist,
                    attribute2String(FileAttribute.ReadOnly),
                    attribute2String(FileAttribute.Hidden),
                    attribute2String(FileAttribute.System),
                    attribute2String(FileAttribute.Directory),
                    attribute2String(FileAttribute.Archive),
                    attribute2String(FileAttribute.Device),
                    attribute2String(FileAttribute.Normal),
                    attribute2String(FileAttribute.Temporary),
                    attribute2String(FileAttribute.SparseFile),
                    attribute2String(FileAttribute.ReparsePoint),
                    attribute2String(FileAttribute.Compressed),
                    attribute2String(FileAttribute.Offline),
                    attribute2String(FileAttribute.NotContentIndexed),
                    attribute2String(FileAttribute.Encrypted),
                    attribute2String(FileAttribute.IntegrityStream),
                    attribute2String(FileAttribute.Virtual),
                    attribute2String(FileAttribute.NoScrubData),
                    attribute2String(FileAttribute.EA),
                    attribute2String(FileAttribute.Pinned),
                    attribute2String(FileAttribute.Unpinned),
                    attribute2String(FileAttribute.EA),
                    attribute2String(FileAttribute.RecallOnDataAccess)
                });
            }
        }

        /// <summary>
        /// Each member is a bit mask that fillTable ANDs with a row's Attributes value.
        /// </summary>
        public enum FileAttribute
        {
            ReadOnly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            IntegrityStream = 0x00008000,
            Virtual = 0x00010000,
            NoScrubData = 0x00020000,
            EA = 0x00040000,
            Pinned = 0x00080000,
            Unpinned = 0x00100000,
            RecallOnOpen = 0x00040000,
            RecallOnDataAccess = 0x00400000,
        }

        /// <summary>
        /// The designer wires this handler to Load. It is empty, so all setup happens in the
        /// constructor.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {

        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
