// dotnet run --project example -- <sample number> [<seconds> | "<button text>"]…
using System;
using System.Globalization;
using System.Linq;

// A missing or non-integer sample number prints the usage and exits with code 1.
if (args.Length == 0 || !int.TryParse(args[0], out var number))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <sample number> [<seconds> | \"<button text>\"]…");
    return 1;
}
var tree = Host.Start(number);
foreach (var arg in args.Skip(1))
{
    // Later arguments act in order: an invariant-culture number such as 0.5 runs that many seconds
    // of frames, and anything else presses the button with exactly that text.
    if (double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) Host.Run(tree, seconds);
    else Host.Press(tree, arg);
}
Host.Print(Console.Out, tree.Root);
return 0;
