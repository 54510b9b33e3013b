/*
 * Declares the late-bound dispatch interface that COM clients call. The GUID and dispatch ids
 * identify the members, so changing them breaks existing callers.
 */
using System.Runtime.InteropServices;

namespace UpdateManager
{
    [Guid("CBE4F685-3A88-470E-984E-2BB5F8FA3D5F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _UpdateManager
    {
        [DispId(1)]
        int CheckKey(string key);

        [DispId(2)]
        int CheckUpdate(string name, ref string version);
    }
}
