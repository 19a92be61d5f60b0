/*
 * Checks the rules the samples rest on: how the patrol track turns progress into distance and
 * position, and how each Var module behaves before and after its CompositeDisposable is disposed.
 * Each Var test maps a source through Double into the same disposables, writes to the source,
 * disposes, then checks what reading, writing or subscribing still does. The last tests cover the
 * CreateOrUpdate, Bind and SpritesheetLine helpers.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Chapter2;
using Godot;
using Microsoft.FSharp.Core;
using Xunit;

/// <summary>The rules that the samples rest on: the track, the Var modules and the bindings.</summary>
public class RuleTests
{
    /// <summary>
    /// An F# function, so it can be passed to the modules' MapVar; a source of 5 maps to 10.
    /// </summary>
    static readonly FSharpFunc<int, int> Double = FuncConvert.FromFunc<int, int>(x => 2 * x);

    [Fact]
    public void AWalkerGoesFromAToBAndBackAt100PixelsAUnit()
    {
        var track = new Chapter2.Utils.PatrolTrack.Main { a = new Marker2D { Position = new Vector2(-300, 0) }, b = new Marker2D { Position = new Vector2(300, 0) } };
        // Each tuple is progress, distance left to B, and x. A and B are 600 pixels apart at 100
        // pixels a unit, so progress 3 leaves 300 at x 0. Past progress 6 the distance turns
        // negative on the way back: 7.5 gives -150 and x 300 - 150 = 150. Progress 12 is back at
        // A.
        foreach (var (progress, distance, x) in new[] { (0f, 600f, -300f), (3f, 300f, 0f), (6f, 0f, 300f), (7.5f, -150f, 150f), (12f, 600f, -300f) })
        {
            Assert.Equal(distance, track.DistanceToB(progress), 0.01f);
            Assert.Equal(x, track.PositionOf(track.DistanceToB(progress)).X, 0.01f);
        }
    }

    [Fact]
    public void Var1CannotBeReadOnceDisposed()
    {
        var disposables = new CompositeDisposable();
        var source = Var1.MakeMVar(disposables, 1);
        var doubled = Var1.MapVar(disposables, Double, source);
        source.Value = 5;
        Assert.Equal(10, doubled.Value);

        disposables.Dispose();
        // After disposal, the read through Var1.Observable.Var<int> throws instead of returning
        // the last value.
        Assert.Throws<ObjectDisposedException>(() => ((Var1.Observable.Var<int>)source).Value);
    }

    [Fact]
    public void Var4IsReadButNotSubscribedOnceDisposed()
    {
        var disposables = new CompositeDisposable();
        var source = Var4.MakeMVar(disposables, 1);
        var doubled = Var4.MapVar(disposables, Double, source);
        source.Value = 5;
        Assert.Equal(10, doubled.Value);

        disposables.Dispose();
        // Unlike Var1, Var4 still returns the last mapped value after disposal; only a new
        // subscription throws.
        Assert.Equal(10, doubled.Value);
        Assert.Throws<ObjectDisposedException>(() => doubled.Subscribe(_ => { }));
    }

    [Fact]
    public void Var6FreezesAndGivesALateSubscriberItsLastValue()
    {
        var disposables = new CompositeDisposable();
        var source = Var6.CreateVar(disposables, 1);
        var doubled = Var6.MapVar(disposables, Double, source);
        source.Value = 5;

        disposables.Dispose();
        // Written after disposal: the mapped value stays frozen at 10 and does not become 14.
        source.Value = 7;
        var seen = new List<int>();
        var completed = false;
        // A late subscriber gets the frozen value once and is completed at once.
        doubled.Subscribe(seen.Add, () => completed = true);
        Assert.Equal(new[] { 10 }, seen);
        Assert.True(completed);
    }

    [Fact]
    public void Var8CompletesItsSubscribersWhenDisposed()
    {
        var disposables = new CompositeDisposable();
        var source = Var8.MakeMVar(disposables, 1);
        var doubled = Var8.MapVar(disposables, Double, source);
        var completed = false;
        doubled.Subscribe(_ => { }, () => completed = true);
        source.Value = 5;
        Assert.Equal(10, doubled.Value);

        disposables.Dispose();
        // Disposal completes subscribers that were attached before it.
        Assert.True(completed);
    }

    [Fact]
    public void Var9PropertiesDropEqualValuesAndCompleteWhenDisposed()
    {
        var disposables = new CompositeDisposable();
        var source = Var9.MakeMVar(disposables, 1);
        var doubled = Var9.MapVar(disposables, Double, source);
        var halves = Var9.MapProperty(disposables, FuncConvert.FromFunc<int, int>(x => x / 2), source);
        var seen = new List<int>();
        var completed = false;
        halves.Subscribe(seen.Add, () => completed = true);
        source.Value = 2;
        source.Value = 3;
        source.Value = 4;
        // The first 0 is 1 / 2, delivered on subscribe. 3 / 2 = 1 repeats the previous value and
        // is dropped, and 4 / 2 = 2 is kept. The plain mapped Var still follows the source: 2 * 4
        // = 8.
        Assert.Equal(new[] { 0, 1, 2 }, seen);
        Assert.Equal(8, doubled.Value);

        disposables.Dispose();
        Assert.True(completed);
    }

    [Fact]
    public void CreateOrUpdateCreatesOnceThenUpdatesAndNeedsAValueAtOnce()
    {
        var disposables = new CompositeDisposable();
        var created = 0;
        var create = FuncConvert.FromFunc((CompositeDisposable _, int value) => { created++; return new FSharpRef<int>(value); });
        var update = FuncConvert.FromAction<FSharpRef<int>, int>((cell, value) => cell.contents = value);
        var subject = new BehaviorSubject<int>(1);
        // The BehaviorSubject already holds 1, so create runs once with it at once. The later 2
        // goes through update into the same cell, and created stays at 1.
        var cell = Chapter2.Utils.CreateOrUpdate(disposables, create, update, subject);
        subject.OnNext(2);
        Assert.Equal((1, 2), (created, cell.contents));

        // A plain Subject has no current value when subscribed, so CreateOrUpdate throws.
        Assert.Throws<InvalidOperationException>(() => Chapter2.Utils.CreateOrUpdate(disposables, create, update, new Subject<int>()));
    }

    [Fact]
    public void BindDeliversOnlyChangesUntilDisposed()
    {
        var disposables = new CompositeDisposable();
        var subject = new Subject<int>();
        var seen = new List<int>();
        Chapter2.Utils.Bind(disposables, subject).ConsumeSetter.Invoke(FuncConvert.FromAction<int>(seen.Add));
        foreach (var value in new[] { 1, 1, 2, 1 }) subject.OnNext(value);
        disposables.Dispose();
        subject.OnNext(3);
        // The repeated 1 is dropped as unchanged, while the last 1 is kept because it differs from
        // 2. The 3 sent after disposal is not delivered.
        Assert.Equal(new[] { 1, 2, 1 }, seen);
    }

    [Fact]
    public void CircledWrapsAtTheRowsEndAndOneWayHoldsIt()
    {
        var line = new Chapter2.Utils.SpritesheetLine(6, 2, 5);
        // Row 2 of a 6-column sheet with 5 frames: frame 4 is 2 * 6 + 4 = 16, and frame 5 wraps to
        // 12. OneWay holds the last frame, 16, for any later index.
        Assert.Equal((16, 12), (line.Circled(4), line.Circled(5)));
        Assert.Equal((16, 16), (line.OneWay(4), line.OneWay(9)));
    }
}
