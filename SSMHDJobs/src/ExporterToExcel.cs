using System;
using System.IO;
using System.Reflection;

namespace SSMHDJobs
{
    /// <summary>
    /// The ExporterToExcel class exports a download file to an Excel workbook, or shows it in
    /// Excel, by COM automation of the installed Excel (late bound, so nothing of Excel is needed
    /// to build). Without Excel, or where COM is not available, both calls return false.
    /// </summary>
    public class ExporterToExcel
    {
        /// <summary>
        /// Excel's xlOpenXMLWorkbook file format (.xlsx).
        /// </summary>
        const int XL_OPEN_XML_WORKBOOK = 51;

        /// <summary>
        /// The _downloadFileManager variable is used internally to find the download files.
        /// </summary>
        DownloadFileManager _downloadFileManager;

        /// <summary>
        /// The _sourceFilename variable is the download file name, with ".csv".
        /// </summary>
        string _sourceFilename;

        /// <summary>
        /// Initializes an instance of the ExporterToExcel class.
        /// </summary>
        /// <param name="sourceFilename">The source file name</param>
        public ExporterToExcel(string sourceFilename)
        {
            _sourceFilename = sourceFilename;
            _downloadFileManager = new DownloadFileManager();
        }

        /// <summary>
        /// Opens the download file in Excel and saves it as a workbook in the destination
        /// directory, under a time-stamped name when one exists already.
        /// </summary>
        /// <param name="destinationDir">The destination directory, ending with a separator</param>
        /// <returns>Returns true for success and false for failure.</returns>
        public bool SaveFile(string destinationDir)
        {
            string destinationPath = destinationDir + _sourceFilename.Replace(".csv", ".xlsx");
            string candidatePath = destinationPath;
            while (File.Exists(candidatePath))
            {
                candidatePath = destinationPath.Replace(".xlsx", _downloadFileManager.GetCurrentDateTimeString() + ".xlsx");
            }
            object excel = StartExcel();
            if (excel == null)
            {
                return false;
            }
            try
            {
                object workbook = OpenWorkbook(excel, _downloadFileManager.GetSourcePath(_sourceFilename));
                Call(workbook, "SaveAs", candidatePath, XL_OPEN_XML_WORKBOOK);
                Call(workbook, "Close", false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                Call(excel, "Quit");
            }
        }

        /// <summary>
        /// Shows the download file in a visible Excel window; Excel stays open for the user.
        /// </summary>
        /// <returns>Returns true for success and false for failure.</returns>
        public bool ViewFile()
        {
            object excel = StartExcel();
            if (excel == null)
            {
                return false;
            }
            try
            {
                OpenWorkbook(excel, _downloadFileManager.GetSourcePath(_sourceFilename));
                excel.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, excel, new object[] { true });
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a running Excel application object, or null when Excel cannot be started.
        /// Mono has no COM ProgID lookup and throws NotImplementedException, which counts as no
        /// Excel.
        /// </summary>
        private static object StartExcel()
        {
            try
            {
                Type excelType = Type.GetTypeFromProgID("Excel.Application");
                return excelType == null ? null : Activator.CreateInstance(excelType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static object OpenWorkbook(object excel, string path)
        {
            object workbooks = excel.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, excel, null);
            return Call(workbooks, "Open", path);
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().InvokeMember(method, BindingFlags.InvokeMethod, null, target, args);
        }
    }
}
