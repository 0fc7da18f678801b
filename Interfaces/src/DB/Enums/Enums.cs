/*
 * Names the keys and codes used for kiosk configuration: property keys, config parameters,
 * required receipt header parts and collector roles.
 */
namespace Interfaces.DB.Enums
{
    /// <summary>
    /// Members have implicit values from 0 in declaration order, so inserting or reordering a key
    /// renumbers every key after it.
    /// </summary>
    public enum KioskPropertyKeys
    {
        AgreementText,
        AllowedDomain,
        CasetteCapacity,
        CheckKioskAddress,
        CheckHeader,
        CheckFooter,
        DealerType,
        KioskID,
        OkpoCode,
        PingFrequency,
        RestartFrequency,
        ServicePassword,
        WebUrlAddress,
        WebQueueCharity,
        WorkWithOutCassette,
        HeaderLicense,
        MaxPrintedCheckAmount,
        RestartOccursAt,
        DBAlias,
        кTerminalAddress,
        кUniversalCheckHeaderPath,
        кUniversalCheckFooterPath
    }

    public enum KioskConfigParameters
    {
        EnableRoute,
        EnableFirewall,
        NetFramework,
        ComPort,
        Validator,
        ComPortsList,
        VirtualPortSecurity,
        EnablePrinterManager
    }

    public enum RequiredHeaderPart
    {
        HeaderLicense = 0,
        HeaderPhoneNumber = 1,
        HeaderPhoneOperatorCodes = 2,
        HeaderPaySystemsTabled = 3
    }

    /// <summary>
    /// None is 0, the default; the roles start at 1.
    /// </summary>
    public enum Collector
    {
        None = 0,
        Technician = 1,
        Encashmentor = 2,
        Norvilia = 3,
        Torvito = 4,
        Original = 5
    }
}
