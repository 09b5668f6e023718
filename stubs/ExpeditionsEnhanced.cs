// Stand-in for the Expeditions Enhanced mod: custom content registration and the content chosen in its expedition menu.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ExpeditionEnhanced
{
    public abstract class CustomContent
    {
        public abstract string ID { get; }
    }

    public abstract class CustomBurden : CustomContent
    {
        public abstract float ScoreMultiplier { get; }
        public abstract string Name { get; }
        public abstract string ManualDescription { get; }
        public abstract Color Color { get; }
        public virtual bool AlwaysUnlocked => false;
    }

    public static class ExpeditionsEnhanced
    {
        public static readonly List<CustomContent> registeredContent = new List<CustomContent>();

        // Ids of the content the player chose in the expedition menu (filled by the host)
        public static readonly List<string> chosenContent = new List<string>();

        public static void RegisterExpeditionContent(CustomContent[] content) => registeredContent.AddRange(content);

        public static bool ActiveContent(string id) => chosenContent.Contains(id) && registeredContent.Any(c => c.ID == id);
    }
}
