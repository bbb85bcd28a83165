/*
 * Permission identifiers with fixed explicit numbers, so the order of the members does not change
 * the stored values.
 */
namespace Infrastructure.Core.SharedDomain.UserRights
{
    public enum PermissionDefinition
    {
        AccessToMasterPanel = 2157,
        AccessToMechanicPanel = 2066,
        CreateAppointment	= 2139,
		AccessToReplacementVehiclePanel	= 2122,
        AppointmentFollowUp	= 2027
    }
}
