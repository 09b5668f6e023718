/*
 * Declares an always-unlocked burden by overriding CustomBurden's properties with a fixed score
 * multiplier, ID, name, manual text and color.
 */
using ExpeditionEnhanced;
using UnityEngine;

public class LabyrinthBurden : CustomBurden
{
    public override float ScoreMultiplier => 50;
    public override string ID => "bur-labyrinth";
    public override string Name => "LABYRINTH";
    public override string ManualDescription => "Every region is rearranged to form a confusing and unfamiliar labyrinth.";
    /// <summary>
    /// Unity Color channels run from 0 to 1, so this is about (239, 190, 64) in 0–255 terms.
    /// </summary>
    public override Color Color => new(0.937f, 0.745f, 0.251f);
    public override bool AlwaysUnlocked => true;
}
