namespace fennevia.AFM.Myob
{
    /// <summary>
    /// AccessType determines how an instance of MYOB is required to be accessed in an operation
    /// </summary>
    public enum MyobAccessType
    {
        ReadOnly,//Specifies that no changes are to be made to the attached MYOB's data
        ReadWrite//Specifies that changes ARE to be made to the attached MYOB's data
    }

    /// <summary>
    /// IdentificationMode determines how a MYOB card method identifies a card record and/or user
    /// </summary>
    public enum MyobIdentifyMode
    {
        /// <summary>
        /// The values are implicitly numbered in this order, so IdentifyByCardID is 0 and
        /// IdenitfyByRecordID is 2 wherever they are cast or stored as integers.
        /// </summary>
        IdentifyByCardID,
        IdentifyByCardName,
        IdenitfyByRecordID
    }
}
