/*
 * Chooses whether registration adds a new code or renews an existing one.
 */
namespace fennevia.AFM.ServerAdmin
{
    public enum RegistrationMode
    {
        AddNewCode,
        RenewExistingCode
    }
}
