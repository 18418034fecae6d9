/*
 * Holds one repository address; the parameterless constructor leaves RepositoryUrl null.
 */
namespace GarsaNex.Model
{
    public class RepositoryModel
    {
        public string RepositoryUrl { get; set; }

        public RepositoryModel()
        {
        }

        public RepositoryModel(string repository)
        {
            RepositoryUrl = repository;
        }

    }
}
