/*
 * Helpers for question counts. One reads a count from JSON nested as course code, then year. The
 * other builds the list of question numbers a user can pick, in steps of ten.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;

namespace MireLio.Util
{
    class CourseUtil
    {
        public static int getNumOfQuestions(JObject zCountData, string courseCode, string courseYear)
        {
            // Any exception while reading, such as an absent course or year, is logged, and the
            // method returns 0.
            try
            {
                return zCountData.Value<JObject>(courseCode).Value<int>(courseYear);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Example: max 35 gives 10, 20, 30, 35; max 30 gives 10, 20, 30; max 5 gives 5 only. Zero
        /// or a negative max gives an empty list.
        /// </summary>
        public static ObservableCollection<int> getQuestionNumSelectionsList(int maxNumber)
        {
            ObservableCollection<int> selections = new ObservableCollection<int>();
            if (maxNumber < 1)
            {
                return selections;
            }

            int multipleOf = 10;
            int count = multipleOf;
            while (count < maxNumber)
            {
                selections.Add(count);
                count = count + multipleOf;
            }
            if (count >= maxNumber)
            {
                selections.Add(maxNumber);
            }

            return selections;

        }
    }
}
