/*
 * Names the integer codes a provider response can carry, so a raw number can be cast straight to a
 * readable member.
 */
namespace Infrastructure.Core.SharedDomain.ProviderMappingResponse
{
    public enum ProviderResponseReturnCodes
    {
        /// <summary>
        /// Set to -1, outside the 0 to 30 range of the other members. A cast integer such as 31
        /// still gives an unnamed value, not this member.
        /// </summary>
        UnknownResponseCode = -1,
        /// <summary>
        /// Zero is also default(ProviderResponseReturnCodes), so a field that was never set reads
        /// as Ok.
        /// </summary>
        Ok = 0,
        InvalidFunctionForThisOrderStatus = 1,
        OverflowInCommissionNumberCalculation = 2,
        DuplicateCommissionNumber = 3,
        InvalidSalesCategory = 4,
        InvalidCustomer = 5,
        InvalidSalesman = 6,
        NoRecordFound = 7,
        InvalidDealer = 8,
        CommissionNumberCouldNotBeCalculatedOrOrderNumberDuplicated = 9,
        InvalidRequestFunction = 10,
        InvalidBrand = 11,
        DealerHasNoPermissionForThisRequest = 12,
        NadinDatabaseNotAccessibleOrSqlError = 13,
        CommunicationCallToIfaFailed = 14,
        LessRecordsReturnedThanRequested = 15,
        InvalidRequestForThisStatus = 16,
        InvalidStatusRequested = 17,
        NumberOfRecordsNotNumeric = 18,
        InvalidDirection = 19,
        FavasCallNotExecuted = 20,
        InvalidRecordTypeRequested = 21,
        CommunicationFailed = 22,
        InvalidDateLength = 23,
        NewOrderNumberCouldNotBerDetermined = 24,
        CustomerNumberAssignedToOrder = 25,
        DuplicateCustomerNumber = 26, 
        InvalidCustomerNumber = 27,
        InvalidAgent = 28,
        InvalidSalesmanDealer = 29,
        OrderReservedByOtherDealer = 30
    }
}
