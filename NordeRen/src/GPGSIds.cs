/*
 * Holds string constants for achievement identifiers, in tiered families such as collector,
 * skyward, gladiator and craftsman, plus a test entry.
 */
namespace NordeRen
{
  public static class GPGSIds
  {
    /// <summary>
    /// These fields are const, so their values are copied into any assembly that uses them at
    /// compile time, and changing one means rebuilding those callers.
    /// </summary>
    public const string achievement_collector_iii = "ACHIEVEMENT_COLLECTOR_III_ID";
    public const string achievement_skyward_ii = "ACHIEVEMENT_SKYWARD_II_ID";
    public const string achievement_skyward_i = "ACHIEVEMENT_SKYWARD_I_ID";
    public const string achievement_gladiator_i = "ACHIEVEMENT_GLADIATOR_I_ID";
    public const string achievement_collector_i = "ACHIEVEMENT_COLLECTOR_I_ID";
    public const string achievement_test = "ACHIEVEMENT_TEST_ID";
    public const string achievement_craftsman_i = "ACHIEVEMENT_CRAFTSMAN_I_ID";
    public const string achievement_collector_ii = "ACHIEVEMENT_COLLECTOR_II_ID";
    public const string achievement_skyward_iii = "ACHIEVEMENT_SKYWARD_III_ID";
  }
}
