// Stands in for the game engine's UnityEngine types that the mod calls; drawing is recorded by Verse.UI.
using System.Globalization;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1})", x, y);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 center => new Vector2(x + width / 2, y + height / 2);
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}x{3})", x, y, width, height);
    }

    public enum ScaleMode { ScaleAndCrop }

    public enum TextAnchor { UpperLeft }

    /// <summary>A blank texture: only its name, the file it stands for, is kept.</summary>
    public class Texture
    {
        public string name;
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// In Unity a group clips what is drawn inside it and offsets it to the group's position.
        /// This stub only records the call, so rects inside keep their own coordinates.
        /// </summary>
        public static void BeginGroup(Rect position) => Verse.UI.Draw("group", position, null);

        public static void EndGroup() => Verse.UI.Draw("end group", default, null);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) =>
            Verse.UI.Draw("texture", position, (image?.name ?? "none") + " " + scaleMode);
    }
}
