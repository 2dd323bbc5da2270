/*
 * Starts a licence validation chain; each method adds one check to it.
 */
namespace DRADANIX.Licensing
{
    public interface IStartValidationChain
    {
        IValidationChain ExpirationDate();
        IValidationChain Signature(string publicKey);
        IValidationChain HardwareID(string hardwareID);
        IValidationChain UniqueID(string uniqueID);
    }
}
