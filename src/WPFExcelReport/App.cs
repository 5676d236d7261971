/*
 * Starts the program. It reads the connection string and settings from the configuration file into
 * a parameter dictionary, sets up one BAKAB45AV95 report document with that dictionary, and shows
 * the document as a window's content. After that, every status message raised through
 * EventDispatcher replaces the window title.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.OracleClient;
using System.Windows;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    /// <summary>
    /// The start: the report window, set up with the parameters of App.config.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = new OracleConnection(ConfigurationManager.ConnectionStrings["OracleDB"].ConnectionString);
            dicParamater["proxy"] = new IntexReptServBLClient(ConfigurationManager.AppSettings["ReportDatabase"]);
            dicParamater["Company"] = ConfigurationManager.AppSettings["Company"];
            dicParamater["ExcelFile"] = ConfigurationManager.AppSettings["ExcelFile"];
            BAKAB45AV95 document = new BAKAB45AV95();
            document.SetUp(dicParamater);
            Window window = new Window();
            window.Title = document.Name;
            window.Content = document;
            // RaiseStatus can run on a job's thread, so the title is set through the window's
            // Dispatcher to keep the change on the UI thread.
            EventDispatcher.Instance.OnStatusChange += (message, type) =>
                window.Dispatcher.BeginInvoke(new Action(() => window.Title = message));
            new App().Run(window);
        }
    }
}
