/*
 * Builds shared, process-wide values once, in the static constructor: scene colors, spritesheet
 * lines, two folk records loaded through LoadFolk, and the nested MiniFolks record that pairs two
 * props entries. The C# runtime runs that constructor before the first access to any static
 * member, so every field below is filled in statement order before use. Later assignments read
 * earlier ones, so the order of steps matters. Tint and Index are the only fields that are not
 * readonly, so other code may overwrite them.
 */
using Godot;
using Microsoft.FSharp.Core;

namespace Chapter2.Startup;

static class Utils
{
    internal static readonly Color DarkBlue;

    internal static readonly Color Highlight;

    /// <summary>
    /// Tint starts as SceneColors.a but takes its hue from Alert in the static constructor.
    /// </summary>
    internal static Color Tint;

    internal static readonly Color DarkRed;

    internal static readonly Color Alert;

    internal static readonly BandsRecord<BandRecord<PropsRecord<ImageTexture, string, LinesRecord<Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine>, string, string, StylesRecord<Chapter2.Utils.Spritesheet, Chapter2.Utils.Spritesheet>>, PropsRecord<ImageTexture, string, LinesRecord<Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine>, string, string, StylesRecord<Chapter2.Utils.Spritesheet, Chapter2.Utils.Spritesheet>>>> MiniFolks;

    internal static readonly LinesRecord<Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine> SpritesheetLines;

    /// <summary>
    /// The field is readonly, but the int held inside the reference cell stays mutable; it starts
    /// at zero.
    /// </summary>
    internal static readonly FSharpRef<int> Counter;

    internal static readonly Chapter2.Utils.SpritesheetLine LineFour;

    internal static readonly Chapter2.Utils.SpritesheetLine LineSix;

    internal static readonly FolkRecord<ImageTexture, string, string, string, StylesRecord<Chapter2.Utils.Spritesheet, Chapter2.Utils.Spritesheet>> Goodspeed;

    internal static readonly FolkRecord<ImageTexture, string, string, string, StylesRecord<Chapter2.Utils.Spritesheet, Chapter2.Utils.Spritesheet>> Mason;

    /// <summary>
    /// Never assigned here, so it holds the default zero until other code writes it.
    /// </summary>
    internal static int Index;

    static Utils()
    {
        DarkBlue = Colors.DarkBlue;
        Tint = Chapter2.Utils.SceneColors.a;
        DarkRed = Colors.DarkRed;
        Alert = Colors.Red;
        // This must run after Alert is set, or it would copy the hue of a default color. Color is
        // a struct, so setting H changes only the stored Tint, never SceneColors.a.
        Tint.H = Alert.H;
        Highlight = Colors.Orange;
        Counter = new FSharpRef<int>(0);
        LineFour = Chapter2.Utils.NextLine(4);
        LineSix = Chapter2.Utils.NextLine(6);
        // NextLine is called with 4, then 6, then 5, in that order; FirstLine and SecondLine fill
        // the other two slots.
        SpritesheetLines = new LinesRecord<Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine>(Chapter2.Utils.NextLine(5), Chapter2.Utils.FirstLine, Chapter2.Utils.SecondLine);
        // Each LoadFolk call passes three text strings followed by two resource uids.
        Goodspeed = Chapter2.Utils.LoadFolk<string, string, string>("Гудспид", "Лабораторная крыса", "Это вас развлекает?", "uid://d4afjvspxy5de", "uid://1xaftj1ltjqy");
        // Icon, last words, name, nickname and styles come from FirstFolk in constructor order,
        // with FolkLines in the third slot.
        var first = new PropsRecord<ImageTexture, string, LinesRecord<Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine>, string, string, StylesRecord<Chapter2.Utils.Spritesheet, Chapter2.Utils.Spritesheet>>(Chapter2.Utils.FirstFolk.Icon, Chapter2.Utils.FirstFolk.LastWords, Chapter2.Utils.FolkLines, Chapter2.Utils.FirstFolk.Name, Chapter2.Utils.FirstFolk.Nickname, Chapter2.Utils.FirstFolk.Styles);
        Mason = Chapter2.Utils.LoadFolk<string, string, string>("Мэйсон", "Шестидесятилетний заключённый", "Лучше бы я стал поэтом.", "uid://dy1hpkquldid", "uid://brg3xcgglh8td");
        var second = new PropsRecord<ImageTexture, string, LinesRecord<Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine>, string, string, StylesRecord<Chapter2.Utils.Spritesheet, Chapter2.Utils.Spritesheet>>(Chapter2.Utils.SecondFolk.Icon, Chapter2.Utils.SecondFolk.LastWords, Chapter2.Utils.FolkLines, Chapter2.Utils.SecondFolk.Name, Chapter2.Utils.SecondFolk.Nickname, Chapter2.Utils.SecondFolk.Styles);
        // First comes the entry built from FirstFolk, then the one from SecondFolk; both share the
        // lines from FolkLines.
        MiniFolks = new BandsRecord<BandRecord<PropsRecord<ImageTexture, string, LinesRecord<Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine>, string, string, StylesRecord<Chapter2.Utils.Spritesheet, Chapter2.Utils.Spritesheet>>, PropsRecord<ImageTexture, string, LinesRecord<Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine>, string, string, StylesRecord<Chapter2.Utils.Spritesheet, Chapter2.Utils.Spritesheet>>>>(
            new BandRecord<PropsRecord<ImageTexture, string, LinesRecord<Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine>, string, string, StylesRecord<Chapter2.Utils.Spritesheet, Chapter2.Utils.Spritesheet>>, PropsRecord<ImageTexture, string, LinesRecord<Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine, Chapter2.Utils.SpritesheetLine>, string, string, StylesRecord<Chapter2.Utils.Spritesheet, Chapter2.Utils.Spritesheet>>>(first, second));
    }
}
