using System;
using System.IO;

namespace Dravitia
{
    /// <summary>
    /// The program's folder under the machine-wide application data folder
    /// (CommonApplicationData/company/application), created when missing.
    /// </summary>
    public class CommonApplicationData
    {
        public string ApplicationFolderPath { get; }

        public CommonApplicationData(string companyFolder, string applicationFolder, bool allUsers)
        {
            var baseFolder = Environment.GetFolderPath(allUsers
                ? Environment.SpecialFolder.CommonApplicationData
                : Environment.SpecialFolder.ApplicationData);
            ApplicationFolderPath = Path.Combine(baseFolder, companyFolder, applicationFolder);
            Directory.CreateDirectory(ApplicationFolderPath);
        }
    }
}
