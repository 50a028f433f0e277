/*
 * Chooses whether a search covers questions or study materials.
 */
namespace MireLio.Model.Search
{
    public enum QuestionSearchContentType
    {
        Questions,
        StudyMaterials
    }
}
