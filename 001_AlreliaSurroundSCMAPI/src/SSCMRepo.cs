/*
 * Summarises a repository on a branch: its repository string, a comment, and four counts (total
 * files, total sub-repositories, removed files and removed sub-repositories). Each count is set
 * and read on its own, so nothing keeps, for example, removed files at or below total files.
 */
namespace Alrelia.SurroundSCM.API
{
    public class SSCMRepo
    {
        private string m_Branch;
        private string m_Repository;
        private string m_Comment;
        /// <summary>
        /// Counts are signed ints starting at 0, and the setters store negative numbers unchanged.
        /// </summary>
        private int m_TotalFiles;
        private int m_TotalSubRepositories;
        private int m_RemovedFiles;
        private int m_RemovedSubRepositories;

        public SSCMRepo()
        {
            // Branch, repository and comment start empty rather than null.
            this.m_Branch = "";
            this.m_Repository = "";
            this.m_Comment = "";
            this.m_TotalFiles = 0;
            this.m_TotalSubRepositories = 0;
            this.m_RemovedFiles = 0;
            this.m_RemovedSubRepositories = 0;
        }

        public string GetBranch()
        {
            return this.m_Branch;
        }


        public string GetRepository()
        {
            return this.m_Repository;
        }


        public string GetComment()
        {
            return this.m_Comment;
        }


        /// <summary>
        /// Getter names differ from the field names: GetTotalNumOfFiles reads m_TotalFiles, and
        /// GetNumOfRemovedSubRepos reads m_RemovedSubRepositories. When tracing use, search by
        /// field.
        /// </summary>
        public int GetTotalNumOfFiles()
        {
            return this.m_TotalFiles;
        }


        public int GetTotalNumOfSubRepos()
        {
            return this.m_TotalSubRepositories;
        }


        public int GetNumOfRemovedFiles()
        {
            return this.m_RemovedFiles;
        }


        public int GetNumOfRemovedSubRepos()
        {
            return this.m_RemovedSubRepositories;
        }


        public void SetBranch(string branch)
        {
            this.m_Branch = branch;
        }


        public void SetRepository(string repository)
        {
            this.m_Repository = repository;
        }


        public void SetComment(string comment)
        {
            this.m_Comment = comment;
        }


        public void SetTotalNumOfFiles(int numOfFiles)
        {
            this.m_TotalFiles = numOfFiles;
        }


        public void SetTotalNumOfSubRepos(int numOfSubRepositories)
        {
            this.m_TotalSubRepositories = numOfSubRepositories;
        }


        /// <summary>
        /// Stores the number as given and does not adjust the total count.
        /// </summary>
        public void SetNumOfRemovedFiles(int numOfRemovedFiles)
        {
            this.m_RemovedFiles = numOfRemovedFiles;
        }


        public void SetNumOfRemovedSubRepos(int numOfRemovedSubRepositories)
        {
            this.m_RemovedSubRepositories = numOfRemovedSubRepositories;
        }
    }
}
