/*
 * Defines the NCEE exam body: the constructor sets its NCEE flag and the id "N", and getMessages
 * returns two fixed prompts.
 */
using MireLio.Util;

namespace DalveRix.ExamBody
{
    public class NceeExamBody: ExamBody
    {
        private readonly string[] messages = new string[]
        {
            "Practice Common Entrance past questions",               
            "Get yourself ready for NCEE Examination",
        };

        public NceeExamBody()
        {
            this.isNcee = true;
            this.examBodyId = "N";
        }

        public override string[] getMessages()
        {
            return messages;
        }
    }
}
