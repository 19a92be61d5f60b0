// Stand-in for the Godot engine: the GUI nodes that the program uses; no layout is computed (see README.md).
using System;
using System.Collections.Generic;

namespace Godot;

public partial class Control : CanvasItem
{
    public enum GrowDirection { Begin, End, Both }

    private readonly Dictionary<string, object> themeOverrides = new();

    public GrowDirection GrowHorizontal { get; set; } = GrowDirection.End;
    public GrowDirection GrowVertical { get; set; } = GrowDirection.End;
    public Vector2 CustomMinimumSize { get; set; }
    public void AddThemeConstantOverride(string name, int constant) => themeOverrides[name] = constant;
    public void AddThemeStyleboxOverride(string name, StyleBox stylebox) => themeOverrides[name] = stylebox;
}

public partial class Container : Control { }
public partial class BoxContainer : Container { }
public partial class VBoxContainer : BoxContainer { }
public partial class MarginContainer : Container { }
public partial class PanelContainer : Container { }

public partial class Label : Control
{
    public string Text { get; set; } = "";
    public LabelSettings LabelSettings { get; set; }
    public void SetText(string text) => Text = text;
}

public partial class LabelSettings
{
    public Color FontColor { get; set; } = Colors.White;
}

public partial class BaseButton : Control
{
    public bool Disabled { get; set; }
    public event Action Pressed;

    /// <summary>Only the "pressed" signal is known: it fires Pressed, as a click on an enabled button does.</summary>
    public void EmitSignal(string signal)
    {
        if (signal == "pressed") Pressed?.Invoke();
    }
}

public partial class Button : BaseButton
{
    public string Text { get; set; } = "";
    public Texture2D Icon { get; set; }
}

public partial class Range : Control
{
    public double Value { get; set; }
    public void SetValue(double value) => Value = value;
}
