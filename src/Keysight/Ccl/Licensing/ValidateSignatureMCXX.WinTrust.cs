using System;

namespace Keysight.Ccl.Licensing
{
    internal static partial class ValidateSignatureMCXX
    {
        private static partial class WinTrust
        {
            // Values from wintrust.h.
            const uint WTD_UI_NONE = 2;
            const uint WTD_REVOKE_NONE = 0;
            const uint WTD_CHOICE_FILE = 1;
            const uint WTD_STATEACTION_IGNORE = 0;

            /// <summary>
            /// The action that verifies a file's Authenticode signature.
            /// </summary>
            static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

            /// <summary>
            /// Verifies the digital signature embedded in the file at path.
            /// </summary>
            /// <returns>true only when WinVerifyTrust trusts the file.</returns>
            internal static unsafe bool EmbeddedSignatureIsValid(string path)
            {
                fixed (char* filePath = path)
                {
                    var fileInfo = new WINTRUST_FILE_INFO_();
                    fileInfo.cbStruct = (uint)sizeof(WINTRUST_FILE_INFO_);
                    fileInfo.pcwszFilePath = filePath;

                    var data = new _WINTRUST_DATA();
                    data.cbStruct = (uint)sizeof(_WINTRUST_DATA);
                    data.dwUIChoice = WTD_UI_NONE;
                    data.fdwRevocationChecks = WTD_REVOKE_NONE;
                    data.dwUnionChoice = WTD_CHOICE_FILE;
                    data.pFile = &fileInfo;
                    data.dwStateAction = WTD_STATEACTION_IGNORE;

                    // System.Guid has the layout of _GUID.
                    var action = WINTRUST_ACTION_GENERIC_VERIFY_V2;

                    // WinVerifyTrust stays the last native call, so the caller's Win32Exception
                    // reads the error it set.
                    return NativeMethods.WinVerifyTrust(null, (_GUID*)&action, &data) == 0;
                }
            }

            // Its fields are filled from a System.Guid, which has this layout. Avoid compiler
            // 'never assigned' warning
#pragma warning disable 649
            private unsafe struct _GUID
            {
                public uint Data1;
                public ushort Data2;
                public ushort Data3;
                public fixed byte Data4[8];
            }
#pragma warning restore 649

            private unsafe struct WINTRUST_FILE_INFO_
            {
                public uint cbStruct;
                public char* pcwszFilePath;
                public void* hFile;
                public _GUID* pgKnownSubject;
            }

            /// <summary>
            /// pFile stands for the union of wintrust.h, of which only the file choice is used.
            /// </summary>
            private unsafe struct _WINTRUST_DATA
            {
                public uint cbStruct;
                public void* pPolicyCallbackData;
                public void* pSIPClientData;
                public uint dwUIChoice;
                public uint fdwRevocationChecks;
                public uint dwUnionChoice;
                public WINTRUST_FILE_INFO_* pFile;
                public uint dwStateAction;
                public void* hWVTStateData;
                public char* pwszURLReference;
                public uint dwProvFlags;
                public uint dwUIContext;
                public void* pSignatureSettings;
            }
        }
    }
}
