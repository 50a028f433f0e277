/*
 * Reads per-course question counts from JSON and builds the list of question-count choices, in
 * steps of 10 and ending at the maximum.
 */
using DalveRix;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace MireLio.Util
{
    class CourseUtil
    {
        public static int getNumOfQuestions(JObject zCountData, string courseCode, string courseYear) 
        {
            // Any failed lookup, such as a missing course code, is caught and reported as 0
            // questions.
            try
            {
                //{ "btc": { "2009": 918, "2011": 60, "2014": 920, "new":1138 } }

                return zCountData.Value<JObject>(courseCode).Value<int>(courseYear);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = " + ex.Message);
            }

            return 0;
        }

        public static ObservableCollection<int> getQuestionNumSelectionsList(int maxNumber)
        {
            ObservableCollection<int> questionNumbersSelectionList = new ObservableCollection<int>();

            if (maxNumber < 1)
            {
                return questionNumbersSelectionList;
            }

            int increment = 10; // increments in which to load question numbers in UI.
           
            int startNum = increment; //start from 10 questions.
            // Examples: maxNumber 35 gives 10, 20, 30, 35; maxNumber 40 gives 10, 20, 30, 40;
            // maxNumber 5 skips the loop and gives just 5.
            while (startNum < maxNumber) 
            {
                questionNumbersSelectionList.Add(startNum);
                startNum = startNum + increment;
            }

            if (startNum >= maxNumber) 
            {
                questionNumbersSelectionList.Add(maxNumber);
            }

            return questionNumbersSelectionList;

        }
    }
}
