/*
 * Drives the menu and the ten samples through Host. Start builds a tree for a sample, Run advances
 * it by seconds of play, and Press clicks a button by its text. The helpers find the Center node
 * that holds a sample's content and sort its children into walkers, remains and coloured messages.
 * Positions follow a track from -300 to 300 at 100 pixels a unit of progress, with the second
 * walker 2 units ahead of the first.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

/// <summary>The menu and the ten samples, run through Main as the host runs them.</summary>
public class SampleTests
{
    /// <summary>
    /// Remains are found by this exact modulate, so it must match the colour they are drawn with.
    /// </summary>
    static readonly Color Ghostly = Colors.Blue with { A = 0.6f } + Colors.White * 0.2f;

    static Control Center(SceneTree tree) => Host.Nodes(tree.Root).OfType<Control>().Single(c => c.Name == "Center");

    /// <summary>
    /// A walker is a direct Node2D child of Center that has a child implementing Implement_Process.
    /// </summary>
    static List<Node2D> Walkers(SceneTree tree) =>
        Center(tree).GetChildren().OfType<Node2D>().Where(n => n.GetChildren().OfType<Implements.Implement_Process>().Any()).ToList();

    static List<Node2D> Remains(SceneTree tree) => Center(tree).GetChildren().OfType<Node2D>().Where(n => n.Modulate.Equals(Ghostly)).ToList();

    /// <summary>
    /// Only labels with LabelSettings count as messages; each is read as its text and font colour.
    /// </summary>
    static List<(string, Color)> Messages(SceneTree tree) =>
        Host.Nodes(Center(tree)).OfType<Label>().Where(l => l.LabelSettings != null).Select(l => (l.Text, l.LabelSettings.FontColor)).ToList();

    /// <summary>Goodspeed killed at progress 1.5, heading to B, 150 pixels from A.</summary>
    static SceneTree GoodspeedKilled(int sample)
    {
        // At progress 1.5 the first walker is at -300 + 150 = -150, heading to B.
        var tree = Host.Start(sample);
        Host.Run(tree, 1.5);
        Host.Press(tree, "Убить Гудспида");
        return tree;
    }

    static void AssertAt(Node2D unit, float x, bool flipH)
    {
        Assert.Equal(x, unit.Position.X, 0.1f);
        Assert.Equal(0f, unit.Position.Y);
        Assert.Equal(flipH, Host.Nodes(unit).OfType<Sprite2D>().Single().FlipH);
    }

    static void AssertRemains(Node2D remains, float x, bool flipH, string lastWords)
    {
        AssertAt(remains, x, flipH);
        Assert.Equal(lastWords, Host.Nodes(remains).OfType<Label>().Single().Text);
    }

    [Fact]
    public void TheMenuListsTheSamplesInOrderAndAChoiceFreesTheOneBefore()
    {
        var tree = Host.Start(4);
        Host.Run(tree, 0.5);
        var main = tree.Root.GetChildren().Single();
        Assert.Equal(
            new[] { "0. Спрайтшиты", "1. Var", "2. ToVarUnsafe", "3. Value после смерти", "4. Возвращаем Value", "5. Подписка после смерти", "6. Заморозка", "7. Ждём смерти", "8. Сообщаем о смерти", "9. Property" },
            main.GetChildren().OfType<Button>().Select(b => b.Text));
        var before = Center(tree);

        // Choosing another sample takes the previous Center out of the tree and adds the new
        // content as main's last child.
        Host.Press(tree, "1. Var");

        Assert.False(before.IsInsideTree());
        var center = Assert.Single(main.GetChildren().Last().GetChildren());
        var markers = center.GetChildren().OfType<Marker2D>().ToList();
        Assert.Equal(new[] { "A", "B" }, markers.Select(m => Host.Nodes(m).OfType<Label>().Single().Text));
        Assert.Equal(new[] { -300f, 300f }, markers.Select(m => m.Position.X));
        Assert.Equal(new[] { Colors.DarkBlue, Colors.Orange }, markers.Select(m => m.GetChildren().OfType<Node2D>().Single().Modulate));
        var walkers = Walkers(tree);
        AssertAt(walkers[0], -300f, false);
        // The new sample starts from progress 0: the first walker is at A, and the second is 2
        // units ahead at -100.
        AssertAt(walkers[1], -100f, false);
    }

    [Fact]
    public void Sample0PlaysEachLineOfTheSheets()
    {
        var tree = Host.Start(0);
        var sprites = Center(tree).GetChildren().OfType<Sprite2D>().ToList();
        Assert.Equal(6, sprites.Count);
        Assert.All(sprites, s => Assert.Equal((6, 3, 10f), (s.Hframes, s.Vframes, s.Scale.X)));

        // Walk is row 1 of 6 frames, Ghost row 2 of 5 played once, GhostStatic row 0 of 4.
        Host.Run(tree, 0.45);
        // The frames fit one step every 0.1 s. At 0.45 s, after 4 steps, Walk shows 6 + 4 = 10,
        // Ghost has reached its last frame 16, and GhostStatic shows 4 mod 4 = 0.
        Assert.Equal(new[] { 10, 16, 0, 10, 16, 0 }, sprites.Select(s => s.Frame));
        Host.Run(tree, 1.0);
        // At 1.45 s, after 14 steps, Walk shows 6 + 14 mod 6 = 8, Ghost holds 16, and GhostStatic
        // shows 14 mod 4 = 2.
        Assert.Equal(new[] { 8, 16, 2, 8, 16, 2 }, sprites.Select(s => s.Frame));
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    [InlineData(7)]
    [InlineData(8)]
    [InlineData(9)]
    public void TheWalkersPatrolFromAToBAndBack(int sample)
    {
        var tree = Host.Start(sample);
        Host.Run(tree, 4.55);
        var walkers = Walkers(tree);
        Assert.Equal(2, walkers.Count);
        // Goodspeed, at progress 4.55, heads to B; Mason, 2 ahead, turned at B and heads back to A.
        AssertAt(walkers[0], 155f, false);
        // The second walker, at progress 6.55, is 55 past B, so its x is 300 - 55 = 245.
        AssertAt(walkers[1], 245f, true);
        // In row 1, 45 steps give 6 + 45 mod 6 = 9, and 65 steps give 6 + 65 mod 6 = 11.
        Assert.Equal(new[] { 9, 11 }, walkers.Select(w => w.GetChildren().OfType<Sprite2D>().Single().Frame));
    }

    [Fact]
    public void Sample3ReadingAKilledUnitFails()
    {
        var tree = GoodspeedKilled(3);
        Host.Run(tree, 0.5);

        var (text, color) = Assert.Single(Messages(tree));
        Assert.StartsWith("Ошибка при чтении из Гудспида:\n", text);
        Assert.Equal(Colors.Red, color);
        Assert.Empty(Remains(tree));
        // The other walker, at progress 4, stands at -300 + 400 = 100.
        AssertAt(Assert.Single(Walkers(tree)), 100f, false);
    }

    [Fact]
    public void Sample4TheKilledLeaveRemainsWhereTheyStopped()
    {
        var tree = GoodspeedKilled(4);
        Host.Run(tree, 3);
        // The second walker is killed at progress 2 + 1.5 + 3 = 6.5, which is 50 past B on its way
        // back. Its remains lie at 250, flipped.
        Host.Press(tree, "Убить Мэйсона");
        Host.Run(tree, 1);

        Assert.Equal(new[] { ("Гудспид убит в 1.500, когда шёл в точку B.", Colors.Green), ("Мэйсон убит в 6.500, когда шёл в точку A.", Colors.Green) }, Messages(tree));
        Assert.Empty(Walkers(tree));
        var remains = Remains(tree);
        Assert.Equal(2, remains.Count);
        AssertRemains(remains[0], -150f, false, "Это вас развлекает?");
        AssertRemains(remains[1], 250f, true, "Лучше бы я стал поэтом.");
    }

    [Fact]
    public void Sample5AGhostCannotSubscribeToAKilledUnit()
    {
        var tree = GoodspeedKilled(5);

        var messages = Messages(tree);
        Assert.Equal(2, messages.Count);
        Assert.Equal(("Гудспид убит в 1.500, когда шёл в точку B.", Colors.Green), messages[0]);
        // The kill message comes first, then the red error from the failed ghost spawn; no remains
        // are made.
        Assert.StartsWith("Ошибка при спавне призрака Гудспид:\n", messages[1].Item1);
        Assert.Equal(Colors.Red, messages[1].Item2);
        Assert.Empty(Remains(tree));
        Assert.Single(Walkers(tree));
    }

    [Theory]
    [InlineData(6, false)]
    [InlineData(7, false)]
    [InlineData(8, true)]
    [InlineData(9, true)]
    public void AKilledUnitLeavesAFrozenGhost(int sample, bool reportsTheStop)
    {
        var tree = GoodspeedKilled(sample);
        Host.Run(tree, 1);

        var expected = new List<(string, Color)>();
        // Samples 8 and 9 report the stop in grey before the kill message; samples 6 and 7 give
        // only the kill message.
        if (reportsTheStop) expected.Add(("Гудспид прекратил движение.", Colors.Gray));
        expected.Add(("Гудспид убит в 1.500, когда шёл в точку B.", Colors.Green));
        Assert.Equal(expected, Messages(tree));
        AssertRemains(Assert.Single(Remains(tree)), -150f, false, "Это вас развлекает?");
        Assert.Single(Walkers(tree));
    }
}
