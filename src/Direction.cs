/*
 * Direction is a two-valued tag for which way something travels between points A and B: A2B has
 * tag 0 and B2A has tag 1. Each case is a single shared instance, and equality, hashing and
 * ordering all reduce to the tag. Color and Destination turn a direction into the colour and the
 * letter of the end it is heading for, with the colours drawn from SceneColors.
 */
using Godot;
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using static Chapter2.Utils;

namespace Chapter2 {

    public static partial class Utils {
        
        [Serializable()]
        [DebuggerDisplay("{__DebugDisplay(),nq}"), CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class Direction : IEquatable<Direction>, IStructuralEquatable, IComparable<Direction>, IComparable, IStructuralComparable {
            /// <summary>
            /// The two static instances below use 0 and 1, the only tags that IsA2B and IsB2A
            /// recognise.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never), CompilerGenerated]
            internal readonly int _tag;
            /// <summary>
            /// Cached instances returned by A2B and B2A, so every request for a case yields the
            /// same object.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never), CompilerGenerated]
            internal static readonly Direction _unique_A2B = new Direction(0);
            [DebuggerBrowsable(DebuggerBrowsableState.Never), CompilerGenerated]
            internal static readonly Direction _unique_B2A = new Direction(1);

            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(Direction))]
            [DebuggerNonUserCode]
            internal Direction(int _tag) {
                this._tag = _tag;
            }
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public static Direction A2B {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0), DebuggerNonUserCode]
                get {
                    return _unique_A2B;
                }
            }
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public bool IsA2B {
                [DebuggerNonUserCode]
                get {
                    return this.Tag == 0;
                }
            }
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public static Direction B2A {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1), DebuggerNonUserCode]
                get {
                    return _unique_B2A;
                }
            }
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public bool IsB2A {
                [DebuggerNonUserCode]
                get {
                    return this.Tag == 1;
                }
            }
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public int Tag {
                [DebuggerNonUserCode]
                get {
                    return this._tag;
                }
            }
            [SpecialName, DebuggerNonUserCode]
            internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Direction, string>>(new PrintfFormat<FSharpFunc<Direction, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(Direction))]
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Direction, string>>(new PrintfFormat<FSharpFunc<Direction, string>, Unit, string, string, Direction>("%+A")).Invoke(this);
            /// <summary>
            /// Orders by tag, so A2B sorts before B2A: A2B.CompareTo(B2A) is 0 - 1 = -1. A null
            /// argument sorts below any instance, giving 1.
            /// </summary>
            public int CompareTo(Direction obj) {
                if (this != null) {
                    if (obj != null) {
                        return this._tag == obj._tag ? 0 : this._tag - obj._tag;
                    }
                    return 1;
                }
                return obj != null ? -1 : 0;
            }
            /// <summary>
            /// The cast throws InvalidCastException when obj is a non-null object of another type;
            /// null passes through and compares as 1.
            /// </summary>
            public int CompareTo(object obj) => this.CompareTo((Direction)obj);
            /// <summary>
            /// The comparer argument is ignored; the ordering is the same as the typed CompareTo.
            /// </summary>
            public int CompareTo(object obj, IComparer comp) => this.CompareTo((Direction)obj);
            /// <summary>
            /// The hash is the tag itself, 0 or 1, so equal directions always hash alike.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) => !(this == null) ? this._tag : 0;
            public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            /// <summary>
            /// Equal exactly when both have the same tag; the comparer is unused, and a null
            /// argument never equals an instance.
            /// </summary>
            public bool Equals(Direction obj, IEqualityComparer comp) {
                bool result;
                if (this != null) {
                    result = (obj != null && this._tag == obj._tag);
                } else {
                    result = (obj == null);
                }
                return result;
            }
            /// <summary>
            /// A non-Direction argument becomes null through as, and so compares unequal.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(Direction))]
            public bool Equals(object obj, IEqualityComparer comp) => this.Equals(obj as Direction, comp);

            /// <summary>
            /// Colour of the destination: heading to A (B2A) uses SceneColors.a, and heading to B
            /// (A2B) uses SceneColors.b.
            /// </summary>
            public Color Color => this.IsB2A ? SceneColors.a : SceneColors.b;

            /// <summary>
            /// Letter of the end being headed for, matching Color: "B" for A2B and "A" for B2A.
            /// </summary>
            public string Destination => this.IsB2A ? "A" : "B";

            public bool Equals(Direction obj) {
                bool result;
                if (this != null) {
                    result = (obj != null && this._tag == obj._tag);
                } else {
                    result = (obj == null);
                }
                return result;
            }

            public sealed override bool Equals(object obj) => this.Equals(obj as Direction);
        }
    }
}
