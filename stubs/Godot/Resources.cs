// Stand-in for the Godot engine: textures, images, styles and resource loading; the art is missing (see README.md).
using System;

namespace Godot;

public partial class Texture2D
{
    public virtual Image GetImage() => Image.CreateEmpty(1, 1, false, Image.Format.Rgbaf);
}

/// <summary>What a missing texture loads as: a blank texture.</summary>
public partial class PlaceholderTexture2D : Texture2D { }

public partial class ImageTexture : Texture2D
{
    private Image image;

    public static ImageTexture CreateFromImage(Image image) => new() { image = image };
    public override Image GetImage() => image;
}

public partial class Image
{
    public enum Format { Rgba8, Rgbaf }

    private Color fill;

    public static Image CreateEmpty(int width, int height, bool useMipmaps, Format format) => new();
    public void Fill(Color color) => fill = color;
}

public partial class StyleBox { }

public partial class StyleBoxFlat : StyleBox
{
    public Color BgColor { get; set; }
    private int cornerRadius;
    public void SetBgColor(Color color) => BgColor = color;
    public void SetCornerRadiusAll(int radius) => cornerRadius = radius;
}

public static partial class GD
{
    /// <summary>The art is not in this project: a uid:// texture loads as a blank placeholder.</summary>
    public static T Load<T>(string path) where T : class
    {
        if (path.StartsWith("uid://")) return new PlaceholderTexture2D() as T;
        Console.Error.WriteLine($"ERROR: cannot load '{path}'.");
        return null;
    }
}
