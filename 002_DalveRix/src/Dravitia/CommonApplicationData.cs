using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dravitia
{
    /// <summary>
    /// The program's folder under the machine-wide application data folder
    /// (CommonApplicationData/company/application), created when missing. For all users, every
    /// local user may modify the folder and what it holds.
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
            var folder = Directory.CreateDirectory(ApplicationFolderPath);
            if (!allUsers) return;
            try
            {
                var security = folder.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
                folder.SetAccessControl(security);
            }
            catch (UnauthorizedAccessException)
            {
                // Only the folder's owner may change its rights; the owner's grant already stands.
            }
        }
    }
}
