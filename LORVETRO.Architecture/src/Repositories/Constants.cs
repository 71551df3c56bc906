/*
 * Attach modes, and shared names for the unit-of-work key and the default configuration.
 */
namespace LORVETRO.Architecture.Repositories
{
    public enum AttachMode
    {
        UpdateDatabase,
        UpdateEntity,
        NoUpdate
    }

    public static class Constants
    {
        public const string UnitOfWorkKey = "UNIT_OF_WORK_OBJECT";

        public const string DefaultUnitOfWorkConfig = "DefaultUnitOfWorkConfig";
        
    }
}
