/*
 * Caches the Employees table through TableCache and returns one employee by card record ID or the
 * list of active ones. Both paths convert each row with one shared builder.
 */
using System.Collections.Generic;
using System.Data;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    public class EmployeesCache : TableCache
    {
        public EmployeesCache(bool is2011Connection) : base(is2011Connection) { }
        public override string CacheSQL
        {
            get
            {
                return "SELECT CardRecordID, Name, LastName, FirstName, IsInactive FROM Employees";
            }
        }

        /// <summary>
        /// Returns null when no cached row has this ID. Errors from the lookup or the builder reach
        /// the caller unwrapped.
        /// </summary>
        public MyobCacheEmployee GetEmployeeByID(int cardRecordID)
        {
            DataRow employeeRow = this.GetRowUsingID(cardRecordID, "CardRecordID");
            if(employeeRow != null)
            {
                return this.BuildFromRow(employeeRow);
            }
            return null;
        }

        public List<MyobCacheEmployee> GetAllActiveEmployees()
        {
            List<MyobCacheEmployee> employees = new List<MyobCacheEmployee>();

            foreach(DataRow row in this.CacheTable.Rows)
            {
                string isInactive = DataHelper.RowValue<string>(row, "IsInactive");
                // Keeps only rows whose IsInactive is exactly N, so a row holding Y, null or any
                // other value is left out.
                if(isInactive == "N")
                {
                    employees.Add(this.BuildFromRow(row));
                }
            }

            return employees;
        }

        private MyobCacheEmployee BuildFromRow(DataRow row)
        {
            MyobCacheEmployee employee = new MyobCacheEmployee();
            employee.CardRecordID = DataHelper.RowValue<int>(row, "CardRecordID");
            employee.Name = DataHelper.RowValue<string>(row, "Name");
            employee.LastName = DataHelper.RowValue<string>(row, "LastName");
            employee.FirstName = DataHelper.RowValue<string>(row, "FirstName");
            string isInactive = DataHelper.RowValue<string>(row, "IsInactive");
            // IsInactive becomes true only for Y; any other value, including N, gives false.
            employee.IsInactive = isInactive == "Y";
            return employee;
        }
    }
}
