/*
 * Holds one page of a paginated API result: totals and page numbers, navigation URLs, and the
 * items in data. Its snake_case property names match JSON keys directly under Newtonsoft.Json.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalveRix.Model.http
{
    public class PaginatedData<T>
    {
        public int total { get; set; }
        public int per_page { get; set; }
        public int current_page { get; set; }
        public int last_page { get; set; }
        public string first_page_url { get; set; }
        public string last_page_url { get; set; }
        public string next_page_url { get; set; }
        public string prev_page_url { get; set; }
        public string path { get; set; }
        /// <summary>
        /// Unlike the page counters, from and to can be null, so callers must handle a missing
        /// range.
        /// </summary>
        public int? from { get; set; }
        public int? to { get; set; }
        public List<T> data { get; set; }
    }
}
