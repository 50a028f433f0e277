/*
 * Holds passage text with from_ and to_ bounds. CourseYear keeps a list of these, and getPassages
 * returns it, never null.
 */
using System;

namespace MireLio.Model
{
    public class Passage
    {
        public string passage { get; set; }
        public int from_ { get; set; }

        public int to_ { get; set; }

        public override string ToString()
        {
            Console.WriteLine("from_ = " + this.from_ + ", to_ = " + this.to_ + ", passage = " + this.passage);
            return base.ToString();

        }
    }
}
