// Stands in for the game's API so the mod builds and runs without the game; written from the
// mod's calls, not the game's code.
using System;

namespace TaleWorlds.Library
{
    public struct Color
    {
        public Color(float red, float green, float blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public float Red { get; }

        public float Green { get; }

        public float Blue { get; }
    }

    public static class Colors
    {
        public static readonly Color Red = new Color(1f, 0f, 0f);
        public static readonly Color Yellow = new Color(1f, 1f, 0f);
        public static readonly Color Green = new Color(0f, 1f, 0f);
        public static readonly Color Cyan = new Color(0f, 1f, 1f);
    }

    public class InformationMessage
    {
        public InformationMessage(string information, Color color)
        {
            Information = information;
            Color = color;
        }

        public string Information { get; }

        public Color Color { get; }
    }

    public static class InformationManager
    {
        /// <summary>The game shows the message in its log; here it goes to standard output.</summary>
        public static void DisplayMessage(InformationMessage message)
        {
            Console.WriteLine(message.Information);
        }
    }
}
