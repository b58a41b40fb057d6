// STAND-IN for Excel, a host program that MicroStudio drives through its interop types, which no
// registry here serves. It is not Excel: it holds workbooks, sheets and cell values in memory, with
// only the members that MainWindow calls, and shows nothing. Formulas are kept as text and are not
// calculated.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        private Workbooks m_workbooks = new Workbooks();

        public bool Visible { get; set; }

        public Workbooks Workbooks
        {
            get { return m_workbooks; }
        }
    }

    public class Workbooks
    {
        private List<Workbook> m_workbooks = new List<Workbook>();

        /// <summary>
        /// A new workbook starts with one sheet, named Sheet1.
        /// </summary>
        public Workbook Add()
        {
            Workbook workbook = new Workbook();
            workbook.Worksheets.Add(null);
            m_workbooks.Add(workbook);
            return workbook;
        }
    }

    public class Workbook
    {
        private Sheets m_worksheets = new Sheets();

        public Sheets Worksheets
        {
            get { return m_worksheets; }
        }
    }

    public class Sheets
    {
        private List<Worksheet> m_sheets = new List<Worksheet>();

        public int Count
        {
            get { return m_sheets.Count; }
        }

        /// <summary>
        /// Sheets are numbered from 1, as in Excel.
        /// </summary>
        public object this[int _index]
        {
            get { return m_sheets[_index - 1]; }
        }

        /// <summary>
        /// Adds a sheet after the given one, or first when none is given, and returns it.
        /// </summary>
        public object Add(object After)
        {
            Worksheet sheet = new Worksheet();
            sheet.Name = "Sheet" + (m_sheets.Count + 1);
            m_sheets.Insert(m_sheets.IndexOf((Worksheet)After) + 1, sheet);
            return sheet;
        }
    }

    public class Worksheet
    {
        private Range m_range = new Range();

        public string Name { get; set; }

        /// <summary>
        /// The sheet's cells: Range["B2"] gives one cell.
        /// </summary>
        public Range Range
        {
            get { return m_range; }
        }
    }

    public class Range
    {
        private Dictionary<string, Range> m_cells;

        public object Value2 { get; set; }

        public object Formula { get; set; }

        public Range this[string _address]
        {
            get
            {
                if (m_cells == null)
                {
                    m_cells = new Dictionary<string, Range>();
                }
                string key = _address.ToUpperInvariant();
                Range cell;
                if (!m_cells.TryGetValue(key, out cell))
                {
                    cell = new Range();
                    m_cells[key] = cell;
                }
                return cell;
            }
        }
    }

    // Declared by MainWindow for charts and not used by it yet.
    public class ChartObjects
    {
    }

    public class ChartObject
    {
    }

    public class Chart
    {
    }
}
