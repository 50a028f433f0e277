/*
 * Backs the home page with a fixed list of four carousel image paths and a Username that raises
 * change notification. It also provides a command that opens practice-type selection for the
 * active package.
 */
using DalveRix.Views.Pages;
using MireLio.Commands;
using MireLio.Model.Content;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Content;
using System.Collections.Generic;
using System.Windows.Input;

namespace MireLio.ViewModel {
    public class MainPageVM : ObservableObject {
        public ICommand prepareExamCommand { get; private set; }

        public List<string> imgs { get; set; }

        public string Username {
            get {
                return username;
            }
            set {
                username = value;
                NotifyPropertyChanged("Username");
            }
        }

        /// <summary>
        /// Shown until another name is assigned.
        /// </summary>
        private string username = "User";

        public MainPageVM() {
            imgs = new List<string>();
            imgs.Add("Assets/images/app_home_1.jpg");
            imgs.Add("Assets/images/app_home_2.jpg");
            imgs.Add("Assets/images/app_home_3.jpg");
            imgs.Add("Assets/images/app_home_4.jpg");
            prepareExamCommand = new GenericCommand(gotoPrepareExam, null);
        }

        private void gotoPrepareExam(object param) {
            List<Package> packages = PackageService.getInstance().all();
            Package activePackage = ContentSyncService.getInstance().getActivePackage(packages);
            // When there is no active package, topic_mapped is treated as true.
            AppNavigationService.getInstance()?.navigateTo(
                new SelectPracticeTypePage(ExamSession.getModeFromActiveProduct(), activePackage?.topic_mapped ?? true, false),
                true);
        }
    }
}
