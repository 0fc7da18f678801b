/*
 * Stand-in for the Windows firewall COM interop (NetFwTypeLib, the HNetCfg.FwMgr object): only the
 * interfaces and members the kiosk calls. The GUIDs are those of the Windows type library, so on
 * Windows the object Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr")) makes casts
 * to them; elsewhere the ProgID is unknown and the kiosk's callers take their fallback.
 */
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { [DispId(1)] get; }
    }

    [ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { [DispId(1)] get; }
    }

    [ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwProfile
    {
        bool FirewallEnabled { [DispId(2)] get; [DispId(2)] set; }
    }
}
