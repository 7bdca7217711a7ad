/*
 * Holds one cost centre's numeric ID and three text fields as a data contract with no logic.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract()]
    public class MyobCacheCostCentre
    {
        #region Properties
        #region CostCentreID
        private int _costCentreID;
        [DataMember()]
        public int CostCentreID
        {
            get { return _costCentreID;}
            set { _costCentreID = value;}
        }
        #endregion // CostCentreID Property

        #region CostCentreIdentifcation
        /// <summary>
        /// The property name is also the serialized member name, so renaming it changes the
        /// contract unless DataMember is given an explicit Name.
        /// </summary>
        private string _costCentreIdentifcation;
        [DataMember()]
        public string CostCentreIdentifcation
        {
            get { return _costCentreIdentifcation;}
            set { _costCentreIdentifcation = value;}
        }
        #endregion // CostCentreIdentifcation Property

        #region CostCentreName
        private string _costCentreName;
        [DataMember()]
        public string CostCentreName
        {
            get { return _costCentreName;}
            set { _costCentreName = value;}
        }
        #endregion // CostCentreName Property

        #region CostCentreIdentName
        /// <summary>
        /// CostCentreIdentName is stored separately and is not built here from the identification
        /// and name fields, so callers must keep it in step.
        /// </summary>
        private string _costCentreIdentName; 
        [DataMember()]
        public string CostCentreIdentName
        {
            get { return _costCentreIdentName; }
            set { _costCentreIdentName = value; }
        }
        #endregion // CostCentreIdentName Property

        #endregion // Properties
    }
}
