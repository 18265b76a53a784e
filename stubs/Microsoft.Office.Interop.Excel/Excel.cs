// Stand-in for Excel, which can't run here: just what CMSTool's Export calls. Showing the
// application (Visible = true) writes the active sheet of the last workbook, row by row and
// tab-separated, to Book1.txt in the temp folder and prints that file's path.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
	public class Application
	{
		private Workbooks workbooks = new Workbooks();

		public Workbooks Workbooks { get { return workbooks; } }

		public bool Visible
		{
			set
			{
				if (!value || workbooks.last == null) return;
				string file = Path.Combine(Path.GetTempPath(), "Book1.txt");
				((_Worksheet)workbooks.last.ActiveSheet).Cells.Write(file);
				Console.WriteLine(file);
			}
		}
	}

	public class Workbooks
	{
		internal _Workbook last;

		public _Workbook Add(object template)
		{
			last = new _Workbook();
			return last;
		}
	}

	public class _Workbook
	{
		private _Worksheet sheet = new _Worksheet();

		public object ActiveSheet { get { return sheet; } }
	}

	public class _Worksheet
	{
		private Range cells = new Range();

		public Range Cells { get { return cells; } }
	}

	public class Range
	{
		private SortedDictionary<int, List<string>> rows = new SortedDictionary<int, List<string>>();

		// Cells are 1-based: [row, column].
		public object this[object row, object column]
		{
			set
			{
				int r = Convert.ToInt32(row), c = Convert.ToInt32(column);
				if (!rows.ContainsKey(r)) rows[r] = new List<string>();
				while (rows[r].Count < c) rows[r].Add("");
				rows[r][c - 1] = Convert.ToString(value);
			}
		}

		internal void Write(string file)
		{
			using (StreamWriter writer = new StreamWriter(file))
			{
				foreach (List<string> cells in rows.Values)
					writer.WriteLine(string.Join("\t", cells.ToArray()));
			}
		}
	}
}
