/*
 * Checks a file's Authenticode signature by calling WinVerifyTrust with the generic verify action.
 * VerifySignedFile copies a WINTRUST_FILE_INFO that names the path into unmanaged memory and
 * points WINTRUST_DATA at it. It then casts the returned code to VerifySignatureResult, so a code
 * with no named member comes back as an unnamed value of that type. The unmanaged copy is released
 * in the finally block whether the call returns or throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PaintDotNet.Setup
{
    // WinVerifyTrust's result: 0 or the HRESULT of the failure.
    public enum VerifySignatureResult
        : int
    {
        SuccessTrusted = 0,
        ProviderUnknown = unchecked((int)0x800B0001),
        ActionUnknown = unchecked((int)0x800B0002),
        SubjectFormUnknown = unchecked((int)0x800B0003),
        SubjectNotTrusted = unchecked((int)0x800B0004),
        NoSignature = unchecked((int)0x800B0100),
        ExplicitDistrust = unchecked((int)0x800B0111),
        BadDigest = unchecked((int)0x80096010)
    }

    public static class Authenticode
    {
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        public static VerifySignatureResult VerifySignedFile(IWin32Window owner, string path, bool showUI, bool checkRevocation)
        {
            var fileInfo = new WINTRUST_FILE_INFO { cbStruct = Marshal.SizeOf<WINTRUST_FILE_INFO>(), pcwszFilePath = path };
            IntPtr fileInfoPtr = Marshal.AllocHGlobal(fileInfo.cbStruct);

            try
            {
                // The block from AllocHGlobal holds no earlier structure, so fDeleteOld is false;
                // true would try to free whatever pointer bytes happen to be in the new block.
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                var data = new WINTRUST_DATA
                {
                    cbStruct = Marshal.SizeOf<WINTRUST_DATA>(),
                    dwUIChoice = showUI ? 1 : 2, // WTD_UI_ALL : WTD_UI_NONE
                    fdwRevocationChecks = checkRevocation ? 1 : 0, // WTD_REVOKE_WHOLECHAIN : WTD_REVOKE_NONE
                    dwUnionChoice = 1, // WTD_CHOICE_FILE
                    pFile = fileInfoPtr
                };

                Guid action = WINTRUST_ACTION_GENERIC_VERIFY_V2;
                // A null owner gives a zero window handle.
                return (VerifySignatureResult)WinVerifyTrust(owner?.Handle ?? IntPtr.Zero, ref action, ref data);
            }
            finally
            {
                // DestroyStructure frees the native copy of the path string that StructureToPtr
                // allocated. It must run before FreeHGlobal, because it reads the block that
                // FreeHGlobal releases.
                Marshal.DestroyStructure<WINTRUST_FILE_INFO>(fileInfoPtr);
                Marshal.FreeHGlobal(fileInfoPtr);
            }
        }

        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WINTRUST_DATA pWVTData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Sequential layout places the fields in declared order, so the order must match the
        /// native structure; fields that VerifySignedFile does not set stay zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_DATA
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }
    }
}
