namespace Samples;

using Godot;
using System.Diagnostics;
using System.Reactive.Disposables;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;

static class AllSamples
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpList<SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>> Items;
    static AllSamples()
    {
      FSharpFunc<int, FSharpFunc<SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>, SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>>> numberTitle = Chapter2.AllSamples.NumberTitle.Instance;
      ListCollector<SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>> collector = new ListCollector<SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>>();
      ImageTexture greenIcon;
      Color color;
      color = Colors.White.Lerp(Colors.DarkGreen, 0.8f);
      Image image = Image.CreateEmpty(24, 24, false, Image.Format.Rgbaf);
      image.Fill(color);
      greenIcon = ImageTexture.CreateFromImage(image);
      ImageTexture redIcon;
      color = Colors.White.Lerp(Colors.DarkRed, 0.8f);
      image = Image.CreateEmpty(24, 24, false, Image.Format.Rgbaf);
      image.Fill(color);
      redIcon = ImageTexture.CreateFromImage(image);
      collector.Add(new SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>(greenIcon, "Спрайтшиты", Chapter2.AllSamples.SpritesheetsSample.Instance));
      collector.Add(new SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>(greenIcon, "Var", Chapter2.AllSamples.VarSample.Instance));
      collector.Add(new SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>(greenIcon, "ToVarUnsafe", Chapter2.AllSamples.ToVarUnsafeSample.Instance));
      collector.Add(new SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>(redIcon, "Value после смерти", Chapter2.AllSamples.ValueAfterDeathSample.Instance));
      collector.Add(new SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>(greenIcon, "Возвращаем Value", Chapter2.AllSamples.ReturnValueSample.Instance));
      collector.Add(new SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>(redIcon, "Подписка после смерти", Chapter2.AllSamples.SubscribeAfterDeathSample.Instance));
      collector.Add(new SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>(greenIcon, "Заморозка", Chapter2.AllSamples.FreezeSample.Instance));
      collector.Add(new SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>(redIcon, "Ждём смерти", Chapter2.AllSamples.AwaitDeathSample.Instance));
      collector.Add(new SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>(greenIcon, "Сообщаем о смерти", Chapter2.AllSamples.ReportDeathSample.Instance));
      collector.Add(new SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>(greenIcon, "Property", Chapter2.AllSamples.PropertySample.Instance));
      Items = ListModule.MapIndexed<SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>, SampleEntry<ImageTexture, string, FSharpFunc<Node, FSharpFunc<CompositeDisposable, Unit>>>>(numberTitle, collector.Close());
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int initialized;
}
