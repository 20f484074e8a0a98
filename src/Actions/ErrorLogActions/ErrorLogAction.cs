/*
 * Appends an error entry to a plain-text log file in the application's base directory, using one
 * file per day, and reports the outcome as a status code and message. Post checks the request,
 * builds the path, creates the folder and file when missing, and appends a fixed block of lines.
 * Any exception becomes a "500" response carrying its message.
 */
using System;
using System.Globalization;
using System.IO;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.ErrorLogActions
{
    /// <summary>
    /// Class for Error log actions
    /// </summary>
    public class ErrorLogAction : AbstractAction
    {
        public ErrorLogAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
        }

        //Appends error log to a daily text file
        public ErrorLogResponse Post(ErrorLogRequest request, string folderName, string fileName)
        {
            ErrorLogResponse response = new();
            try
            {
                // When FunctionName or ErrorDescription is null, or folderName is blank, nothing
                // is written and the response comes back with no status set here.
                if (request.FunctionName != null && request.ErrorDescription != null)
                {
                    string currentPath = AppDomain.CurrentDomain.BaseDirectory.ToString();
                    if (!string.IsNullOrWhiteSpace(folderName))
                    {
                        if (!Directory.Exists(currentPath + folderName))
                            Directory.CreateDirectory(currentPath + folderName);
                        // The path is plain concatenation with no separator added, so folderName
                        // must end in one: folder "Logs\" and file "api" give
                        // "Logs\api_yyyyMMdd.txt".
                        var newFilePath = currentPath + folderName + fileName + "_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".txt";
                        if (!File.Exists(newFilePath))
                        {
                            File.Create(newFilePath).Dispose();
                        }
                        using (StreamWriter sw = File.AppendText(newFilePath))
                        {
                            sw.WriteLine("File Name: " + request.FileName);
                            sw.WriteLine("Function Name: " + request.FunctionName);
                            // The entry time uses the current culture, while the file-name date
                            // uses the invariant culture.
                            sw.WriteLine("Error Log Time: " + DateTime.Now.ToString());
                            sw.WriteLine("Error Description: " + request.ErrorDescription);
                            sw.WriteLine("-------------------------------------------------------");
                            sw.Close();
                        }
                        response.StatusCode = "200";
                        response.StatusMessage = Resource.ErrorLogCreatedSuccessMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while creating the folder, creating the file or writing to it all reach
                // this handler.
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }
    }
}
