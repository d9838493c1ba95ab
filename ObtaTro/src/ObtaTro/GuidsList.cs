/*
 * Identifiers for the package and for the command set whose commands VSPlugin registers.
 */
using System;

namespace ObtaTro
{
    static class GuidsList
    {
        public const string PackageGuidString = "7614ca39-37a9-4751-b5d8-1147f8a3111b";

        public static readonly Guid guidMenuAndCommandsCmdSet = new Guid("{19492BCB-32B3-4EC3-8826-D67CD5526655}");
    }
}
