/*
 * Declares the Windows token information classes, the elevation structure and the elevation types
 * used when asking a process token about its elevation.
 */
using Microsoft.Win32.SafeHandles;

namespace Network.Tools
{
    /// <summary>
    /// Values follow the Win32 TOKEN_INFORMATION_CLASS numbering, which starts at 1, so they can be
    /// passed to GetTokenInformation as they are.
    /// </summary>
    public enum TokenInformationClass
    {
        TokenUser = 1,
        TokenGroups = 2,
        TokenPrivileges = 3,
        TokenOwner = 4,
        TokenPrimaryGroup = 5,
        TokenDefaultDacl = 6,
        TokenSource = 7,
        TokenType = 8,
        TokenImpersonationLevel = 9,
        TokenStatistics = 10,
        TokenRestrictedSids = 11,
        TokenSessionId = 12,
        TokenGroupsAndPrivileges = 13,
        TokenSessionReference = 14,
        TokenSandBoxInert = 15,
        TokenAuditPolicy = 16,
        TokenOrigin = 17,
        TokenElevationType = 18,
        TokenLinkedToken = 19,
        TokenElevation = 20,
        TokenHasRestrictions = 21,
        TokenAccessInformation = 22,
        TokenVirtualizationAllowed = 23,
        TokenVirtualizationEnabled = 24,
        TokenIntegrityLevel = 25,
        TokenUiAccess = 26,
        TokenMandatoryPolicy = 27,
        TokenLogonSid = 28,
        MaxTokenInfoClass = 29
    }

    public struct TokenElevation
    {
        /// <summary>
        /// A nonzero value means the token is elevated.
        /// </summary>
        public uint TokenIsElevated;
    }

    /// <summary>
    /// Default means the token is not split, Full means an elevated token and Limited means a
    /// filtered one.
    /// </summary>
    public enum TokenElevationType
    {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull = 2,
        TokenElevationTypeLimited = 3
    }
}
