// Stand-in for Microsoft Excel's interop types (Excel is a host program, reached by COM on Windows):
// just the types and members that CalllistQuery.SaveAsExcelSetFile uses. No Excel runs behind them.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATChart = -4109, xlWBATExcel4IntlMacroSheet = 4, xlWBATExcel4MacroSheet = 3, xlWBATWorksheet = -4167 }

    public enum XlSheetType { xlChart = -4109, xlDialogSheet = -4116, xlExcel4IntlMacroSheet = 4, xlExcel4MacroSheet = 3, xlWorksheet = -4167 }

    public interface Application
    {
        Workbooks Workbooks { get; }
        void Quit();
    }

    public interface Workbooks
    {
        Workbook Add(object Template);
        void Close();
    }

    public interface Workbook
    {
        object ActiveSheet { get; }
        Sheets Sheets { get; }
        bool Saved { get; set; }
        void SaveCopyAs(object Filename);
    }

    public interface Sheets
    {
        object Add(object Before, object After, object Count, object Type);
    }

    public interface Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
    }

    public interface Range
    {
        object this[object RowIndex, object ColumnIndex] { get; set; }
    }
}
