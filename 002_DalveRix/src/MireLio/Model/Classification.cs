/*
 * A classification with a title and description, plus a TopicClassification row that links one
 * topic id to one classification id.
 */
namespace MireLio.Model
{
   public class Classification
    {
        public int id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
    }


    public class TopicClassification
    {
        public int id { get; set; }
        public int topic_id { get; set; }
        public int classification_id { get; set; }
    }
}
