/*
 * Numeric command IDs in the command set; VSPlugin binds cmdProfile to its profiling action.
 */
namespace ObtaTro
{
    static class PkgCmdIdList
    {
        public const int cmdProfile = 0x2002;
        public const int cmdProfileNoDebug = 0x2003;
    }
}
