/*
 * Holds one per-question instruction text with from_ and to_ bounds. CourseYear stores a list of
 * these, and getInstructions returns it, never null.
 */
using System;


namespace MireLio.Model
{
    public class Instruction
    {
        public string per_question_instruction { get; set; }
        public int from_ { get; set; }

        public int to_ { get; set; }

        public override string ToString()
        {
            Console.WriteLine("from_ = " + this.from_ + ", to_ = " + this.to_ + ", per_question_instruction = " + this.per_question_instruction);
            return base.ToString();

        }
    }
}
