/*
 * Caches the jobs that are not headers and returns each as a MyobCacheJob with its ID, name,
 * number and a combined display label.
 */
using System.Collections.Generic;
using System.Data;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    public class JobsCache : TableCache
    {
        public JobsCache(bool is2011Connection) : base(is2011Connection) { }
        public override string CacheSQL
        {
            get
            {
                // The WHERE clause drops header jobs, and the query itself builds the label: job
                // number 100 named Fitout gives 100 (Fitout).
                return "SELECT JobID, JobName, JobNumber, [JobNumber]+' ('+[JobName]+')' As JobNumberName FROM Jobs WHERE IsHeader='N'";
            }
        }

        /// <summary>
        /// Has no try block, so a conversion error reaches the caller unwrapped. An empty cache
        /// gives an empty list.
        /// </summary>
        public List<MyobCacheJob> GetAllJobs()
        {
            List<MyobCacheJob> jobs = new List<MyobCacheJob>();

            foreach (DataRow row in this.CacheTable.Rows)
            {
                jobs.Add(this.BuildFromRow(row));
            }

            return jobs;
        }

        private MyobCacheJob BuildFromRow(DataRow row)
        {
            return new MyobCacheJob
            {
                JobID = DataHelper.RowValue<int>(row, "JobID"),
                JobName = DataHelper.RowValue<string>(row, "JobName"),
                JobNumber = DataHelper.RowValue<string>(row, "JobNumber"),
                JobNumberName = DataHelper.RowValue<string>(row, "JobNumberName"),
            };
        }
    }
}
