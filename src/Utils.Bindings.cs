/*
 * Connects bindings to Godot node properties. Each extension method passes the binding a setter
 * that writes one property of the given node, such as visibility, text or position. Invoking the
 * binding's ConsumeSetter is what subscribes that setter. For a binding made by Bind, the property
 * is written on each value that differs from the previous one, and writes stop once the
 * CompositeDisposable given to Bind is disposed.
 */
using System;
using Godot;
using Microsoft.FSharp.Core;

namespace Chapter2 {
    public static partial class Utils {

        /// <summary>
        /// Drives visibility: true shows the item and false hides it.
        /// </summary>
        public static void Draw(this CanvasItem _this, Binding.Main<bool> binding)
        => binding.ConsumeSetter.Invoke(
            FuncConvert.FromAction<bool>(visible => {
                _this.SetVisible(visible);
            })
        );

        public static void Frame(this Sprite2D _this, Binding.Main<int> binding)
        => binding.ConsumeSetter.Invoke(
            FuncConvert.FromAction<int>(frame => {
                _this.SetFrame(frame);
            })
        );

        public static void FlipH(this Sprite2D _this, Binding.Main<bool> binding)
        => binding.ConsumeSetter.Invoke(
            FuncConvert.FromAction<bool>(flipH => {
                _this.SetFlipH(flipH);
            })
        );

        public static void Position(this Node2D _this, Binding.Main<Godot.Vector2> binding)
        => binding.ConsumeSetter.Invoke(
            FuncConvert.FromAction<Godot.Vector2>(position => {
                _this.SetPosition(position);
            })
        );

        public static void Text(this Label _this, Binding.Main<string> binding)
        => binding.ConsumeSetter.Invoke(
            FuncConvert.FromAction<string>(text => {
                _this.SetText(text);
            })
        );

        public static void Value(this Godot.Range _this, Binding.Main<double> binding)
        => binding.ConsumeSetter.Invoke(
            FuncConvert.FromAction<double>(value => {
                _this.SetValue(value);
            })
        );

        public static void BgColor(this StyleBoxFlat _this, Binding.Main<Godot.Color> binding)
        => binding.ConsumeSetter.Invoke(
            FuncConvert.FromAction<Godot.Color>(color => {
                _this.SetBgColor(color);
            })
        );
    }
}
