/*
 * Pairs a course with a chosen number of questions. The type is marked Obsolete.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MireLio.Model
{
    [Obsolete]
    public class SelectedCourse
	{
        private List<string> _courseYearsList;
        private List<int> _numOfQuestionsList;

        public Course course { get; set; }

        public int numOfQuestion { get; set; }
    }
}
