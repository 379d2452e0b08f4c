/*
 * Holds four machine identity strings plus MachineId, and each Ok property reports whether its
 * matching string is non-empty.
 */
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace MIBEZO.Licensing
{
    public sealed class MachineFp
    {
        public string A, B, C, D, MachineId;
        public bool AOk { get { return !string.IsNullOrEmpty(A); } }
        public bool BOk { get { return !string.IsNullOrEmpty(B); } }
        public bool COk { get { return !string.IsNullOrEmpty(C); } }
        public bool DOk { get { return !string.IsNullOrEmpty(D); } }
    }
}
