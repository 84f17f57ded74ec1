using System;
using System.Runtime.InteropServices;

namespace Runner
{
    public static class UtilsNative
    {
        private const UInt32 CLSCTX_LOCAL_SERVER = 0x4;
        private static readonly Guid CLSID_ApplicationActivationManager = new Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C");
        private static readonly Guid IID_IApplicationActivationManager = new Guid("2e941141-7f97-4756-ba1d-9decde894a3d");

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int ActivateApplicationMethod(IntPtr self, [MarshalAs(UnmanagedType.LPWStr)] string appUserModelId, [MarshalAs(UnmanagedType.LPWStr)] string arguments, int options, out UInt32 processId);

        [DllImport("ole32")]
        private static extern int CoCreateInstance(ref Guid clsid, IntPtr outer, UInt32 context, ref Guid iid, out IntPtr instance);

        /// <summary>
        /// Starts an application through Windows' application activation manager
        /// </summary>
        /// <param name="appUserModelID">The app user model ID of the application, followed by "!" and its application ID</param>
        /// <returns>The PID of the started process</returns>
        public static UInt32 RunMetroApplication(string appUserModelID)
        {
            Guid clsid = CLSID_ApplicationActivationManager;
            Guid iid = IID_IApplicationActivationManager;
            IntPtr manager;
            Marshal.ThrowExceptionForHR(CoCreateInstance(ref clsid, IntPtr.Zero, CLSCTX_LOCAL_SERVER, ref iid, out manager));
            try
            {
                //ActivateApplication is the first slot after IUnknown's QueryInterface, AddRef and Release
                IntPtr method = Marshal.ReadIntPtr(Marshal.ReadIntPtr(manager), 3 * IntPtr.Size);
                ActivateApplicationMethod activateApplication = Marshal.GetDelegateForFunctionPointer<ActivateApplicationMethod>(method);
                UInt32 processId;
                Marshal.ThrowExceptionForHR(activateApplication(manager, appUserModelID, null, 0, out processId));
                return processId;
            }
            finally
            {
                Marshal.Release(manager);
            }
        }
    }
}
