/*
 * Runs one-time startup work when constructed: initializes the database file and app settings
 * through their singletons, touches the session and document loader singletons so they exist,
 * ensures the course, course-year, question and option tables exist, then starts a TempTask on a
 * background task.
 */
using System.Threading.Tasks;
using DalveRix;
using MireLio.Extras;
using MireLio.Util;
using DalveRix.Dao;
using MireLio.Model;
using Newtonsoft.Json;
using DalveRix.RESTService;

namespace MireLio.App
{
    class AppBootstrap
    {
        public AppBootstrap()
        {
               
            DBCreator.getInstance().init();
            AppInit.getInstance().init();
            UserSession.getInstance();
            DocLoader.getInstance();
            new CourseDAO().CreateTable();
            new CourseYearDAO().CreateTable();
            new QuestionDAO().CreateTable();
            new OptionDAO().CreateTable();
            doTempTask();
           
        }

        private void doTempTask()
        {
            Task.Factory.StartNew(() =>
            {
                TempTask tempTask = new TempTask();
            });
        }
    }
}
