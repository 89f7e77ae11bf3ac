/*
 * Three levels of aggressiveness, from Mild through Normal to Aggressive.
 */
namespace RenviRel.AI.Profiles {
    public enum AggressivenessLevel {
        Mild,
        Normal,
        Aggressive
    }
}
