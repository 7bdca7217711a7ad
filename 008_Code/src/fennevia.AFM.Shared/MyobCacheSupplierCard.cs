/*
 * Holds one supplier card: its record ID and identifiers, its currency, its credit limit and
 * balance, and its payment terms. Every member is a data member and the class has no logic, so
 * values such as the balance are stored as given and never recomputed.
 */
using System;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract()]
    public class MyobCacheSupplierCard
    {
        #region Properties
        #region CardRecordID
        /// <summary>
        /// CardRecordID shares its name and int type with MyobCachePurchase.CardRecordID and
        /// MyobCachePurchaseLine.CardRecordID.
        /// </summary>
        private int _cardRecordID;
        [DataMember()]
        public int CardRecordID
        {
            get { return _cardRecordID;}
            set { _cardRecordID = value;}
        }
        #endregion // CardRecordID Property

        #region CardIdentification
        /// <summary>
        /// CardIdentification and Name default to null when they are not set, as there is no
        /// constructor.
        /// </summary>
        private String _cardIdentification;
        [DataMember()]
        public String CardIdentification
        {
            get { return _cardIdentification;}
            set { _cardIdentification = value;}
        }
        #endregion // CardIdentification Property

        #region Name
        private String _name;
        [DataMember()]
        public String Name
        {
            get { return _name;}
            set { _name = value;}
        }
        #endregion // Name Property

        #region CurrencyID
        private int _currencyID;
        [DataMember()]
        public int CurrencyID
        {
            get { return _currencyID;}
            set { _currencyID = value;}
        }
        #endregion // CurrencyID Property

        #region CreditLimitAmount
        /// <summary>
        /// CreditLimitAmount and AccountBalanceAmount are doubles; nothing here compares the
        /// balance against the limit.
        /// </summary>
        private double _creditLimitAmount;
        [DataMember()]
        public double CreditLimitAmount
        {
            get { return _creditLimitAmount;}
            set { _creditLimitAmount = value;}
        }
        #endregion // CreditLimitAmount Property

        #region AccountBalanceAmount
        private double _accountBalanceAmount;
        [DataMember()]
        public double AccountBalanceAmount
        {
            get { return _accountBalanceAmount;}
            set { _accountBalanceAmount = value;}
        }
        #endregion // AccountBalanceAmount Property

        #region IsIndividual
        /// <summary>
        /// IsIndividual defaults to false, so an instance built without it counts as not an
        /// individual.
        /// </summary>
        private bool _isIndividual;
        [DataMember()]
        public bool IsIndividual
        {
            get { return _isIndividual;}
            set { _isIndividual = value;}
        }
        #endregion // IsIndividual Property

        #region TermsOfPayment
        /// <summary>
        /// TermsOfPayment and TermsDescription are separate strings; this class does not derive the
        /// description from the other terms fields.
        /// </summary>
        private String _termsOfPayment;
        [DataMember()]
        public String TermsOfPayment
        {
            get { return _termsOfPayment;}
            set { _termsOfPayment = value;}
        }
        #endregion // TermsOfPayment Property

        #region BalanceDueDays
        /// <summary>
        /// BalanceDueDays and BalanceDueDate are both ints; neither is converted to a DateTime
        /// here, unlike the dates in the purchase classes.
        /// </summary>
        private int _balanceDueDays;
        [DataMember()]
        public int BalanceDueDays
        {
            get { return _balanceDueDays;}
            set { _balanceDueDays = value;}
        }
        #endregion // BalanceDueDays Property

        #region BalanceDueDate
        private int _balanceDueDate;
        [DataMember()]
        public int BalanceDueDate
        {
            get { return _balanceDueDate;}
            set { _balanceDueDate = value;}
        }
        #endregion // BalanceDueDate Property

        #region TermsDescription
        private String _termsDescription;
        [DataMember()]
        public String TermsDescription
        {
            get { return _termsDescription;}
            set { _termsDescription = value;}
        }
        #endregion // TermsDescription Property

        #endregion // Properties
    }
}
