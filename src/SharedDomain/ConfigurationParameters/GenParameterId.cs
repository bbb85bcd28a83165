/*
 * Configuration parameter ids with explicit numeric values, used as keys for typed parameter
 * lookups.
 */
namespace Infrastructure.Core.SharedDomain.ConfigurationParameters
{
    public enum GenParameterId
    {
        Undefined = 0,
        SignatureRegistrationParameter = 246,
        ActivSendSMSWorkshop = 82,
        StorageDocumentPath = 248,
        KitsWithTaxes = 260
    }
}
