// Records of the program: sealed, with read-only fields in alphabetical order.

/// <summary>
/// A unit's core.
/// </summary>
public sealed class CoreRecord<TDisposables, TModel, TProps, TView>
{
    public CoreRecord(TDisposables Disposables, TModel Model, TProps Props, TView View)
    {
        this.Disposables = Disposables;
        this.Model = Model;
        this.Props = Props;
        this.View = View;
    }

    public TDisposables Disposables { get; }
    public TModel Model { get; }
    public TProps Props { get; }
    public TView View { get; }
}

/// <summary>
/// A folk before its lines.
/// </summary>
public sealed class FolkRecord<TIcon, TLastWords, TName, TNickname, TStyles>
{
    public FolkRecord(TIcon Icon, TLastWords LastWords, TName Name, TNickname Nickname, TStyles Styles)
    {
        this.Icon = Icon;
        this.LastWords = LastWords;
        this.Name = Name;
        this.Nickname = Nickname;
        this.Styles = Styles;
    }

    public TIcon Icon { get; }
    public TLastWords LastWords { get; }
    public TName Name { get; }
    public TNickname Nickname { get; }
    public TStyles Styles { get; }
}

/// <summary>
/// A folk's sheet lines.
/// </summary>
public sealed class LinesRecord<TGhost, TGhostStatic, TWalk>
{
    public LinesRecord(TGhost Ghost, TGhostStatic GhostStatic, TWalk Walk)
    {
        this.Ghost = Ghost;
        this.GhostStatic = GhostStatic;
        this.Walk = Walk;
    }

    public TGhost Ghost { get; }
    public TGhostStatic GhostStatic { get; }
    public TWalk Walk { get; }
}

/// <summary>
/// What CreateOrUpdate keeps once the first value has come.
/// </summary>
public sealed class CreatedRecord<TDispose, TResult>
{
    public CreatedRecord(TDispose Dispose, TResult Result)
    {
        this.Dispose = Dispose;
        this.Result = Result;
    }

    public TDispose Dispose { get; }
    public TResult Result { get; }
}

/// <summary>
/// The two folks of a band.
/// </summary>
public sealed class BandRecord<TGoodspeed, TMason>
{
    public BandRecord(TGoodspeed Goodspeed, TMason Mason)
    {
        this.Goodspeed = Goodspeed;
        this.Mason = Mason;
    }

    public TGoodspeed Goodspeed { get; }
    public TMason Mason { get; }
}

/// <summary>
/// A folk's sheet styles.
/// </summary>
public sealed class StylesRecord<TGhost, TOutlined>
{
    public StylesRecord(TGhost Ghost, TOutlined Outlined)
    {
        this.Ghost = Ghost;
        this.Outlined = Outlined;
    }

    public TGhost Ghost { get; }
    public TOutlined Outlined { get; }
}

/// <summary>
/// The bands of folks.
/// </summary>
public sealed class BandsRecord<TRock>
{
    public BandsRecord(TRock Rock)
    {
        this.Rock = Rock;
    }

    public TRock Rock { get; }
}

/// <summary>
/// A unit's model.
/// </summary>
public sealed class ModelRecord<TDirection, TDistance, TFrame, TPosition, TProgress>
{
    public ModelRecord(TDirection Direction, TDistance Distance, TFrame Frame, TPosition Position, TProgress Progress)
    {
        this.Direction = Direction;
        this.Distance = Distance;
        this.Frame = Frame;
        this.Position = Position;
        this.Progress = Progress;
    }

    public TDirection Direction { get; }
    public TDistance Distance { get; }
    public TFrame Frame { get; }
    public TPosition Position { get; }
    public TProgress Progress { get; }
}

/// <summary>
/// The messages view and the function that adds a message to it.
/// </summary>
public sealed class MessagesRecord<TAdd, TView>
{
    public MessagesRecord(TAdd Add, TView View)
    {
        this.Add = Add;
        this.View = View;
    }

    public TAdd Add { get; }
    public TView View { get; }
}

/// <summary>
/// A folk's props.
/// </summary>
public sealed class PropsRecord<TIcon, TLastWords, TLines, TName, TNickname, TStyles>
{
    public PropsRecord(TIcon Icon, TLastWords LastWords, TLines Lines, TName Name, TNickname Nickname, TStyles Styles)
    {
        this.Icon = Icon;
        this.LastWords = LastWords;
        this.Lines = Lines;
        this.Name = Name;
        this.Nickname = Nickname;
        this.Styles = Styles;
    }

    public TIcon Icon { get; }
    public TLastWords LastWords { get; }
    public TLines Lines { get; }
    public TName Name { get; }
    public TNickname Nickname { get; }
    public TStyles Styles { get; }
}

/// <summary>
/// An entry of the samples menu.
/// </summary>
public sealed class SampleEntry<TIcon, TTitle, TRun>
{
    public SampleEntry(TIcon Icon, TTitle Title, TRun Run)
    {
        this.Icon = Icon;
        this.Title = Title;
        this.Run = Run;
    }

    public TIcon Icon { get; }
    public TTitle Title { get; }
    public TRun Run { get; }
}
