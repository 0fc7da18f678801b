/*
 * Names the action in progress in the account context: default, saving templates or emailing a
 * receipt.
 */
namespace Interfaces.VelroTia.Enums
{
    public enum BnkContextActionType
    {
        Default,
        SaveTemplates,
        SendCheckToEmail
    }
}
