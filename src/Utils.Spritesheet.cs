/*
 * Describes sprite sheets and single animation rows within them, and turns an animation step into
 * a frame index. Spritesheet carries a texture with its row and column counts, and SetSpritesheet
 * applies it to a Sprite2D. SpritesheetLine picks one row and a frame count; its Circled and
 * OneWay methods map a step number to a Sprite2D frame, either looping or stopping at the last
 * frame. NextLine hands out lines row by row from the shared FolkCounter, so the order of calls
 * decides which row each caller gets. Both types test equality and hash by their fields, and
 * SpritesheetLine is also ordered.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Microsoft.FSharp.Core;

namespace Chapter2 {
    public static partial class Utils {
        /// <summary>
        /// Puts the sheet on the sprite: its texture, cut into the sheet's columns and rows.
        /// </summary>
        public static void SetSpritesheet(this Sprite2D _this, Spritesheet sheet) {
            // With hframes set, Godot numbers frames row by row, so frame n sits at column n %
            // hframes of row n / hframes; this is the numbering SpritesheetLine.Circled produces.
            _this.Texture = sheet.Texture;
            _this.Hframes = sheet.Hframes;
            _this.Vframes = sheet.Vframes;
        }

        /// <summary>
        /// The next row of the folks' sheets, which have 6 columns; FolkCounter numbers the rows.
        /// </summary>
        internal static SpritesheetLine NextLine(int frameCount) {
            // Reads and then advances the shared counter: if it holds 2, this call gets row 2 and
            // the next caller gets row 3. Nothing here resets it, so rows keep climbing across
            // calls.
            var row = FolkCounter.contents;
            FolkCounter.contents = row + 1;
            return SpritesheetLine.create(6, row, frameCount);
        }

        /// <summary>
        /// One row of a sheet: the sheet's column count, the row, and how many frames of that row
        /// the animation uses, counted from its first column.
        /// </summary>
        [Serializable()]
        public sealed class SpritesheetLine : IEquatable<SpritesheetLine>, IStructuralEquatable, IComparable<SpritesheetLine>, IComparable, IStructuralComparable {
            /// <summary>
            /// Column count of the whole sheet, used as the row stride when a row is turned into a
            /// frame index.
            /// </summary>
            internal int hframes;
            /// <summary>
            /// Zero-based row within the sheet.
            /// </summary>
            internal int row;
            /// <summary>
            /// Number of frames in the row's animation; Circled divides by it, so 0 makes Circled
            /// throw DivideByZeroException.
            /// </summary>
            internal int frameCount;

            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(SpritesheetLine))]
            public SpritesheetLine(int hframes, int row, int frameCount) {
                this.hframes = hframes;
                this.row = row;
                this.frameCount = frameCount;
            }
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int Hframes => hframes;
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int Row => row;
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int FrameCount => frameCount;
            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(SpritesheetLine))]
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SpritesheetLine, string>>(new PrintfFormat<FSharpFunc<SpritesheetLine, string>, Unit, string, string, SpritesheetLine>("%+A")).Invoke(this);
            /// <summary>
            /// Orders lexicographically: Hframes first, then Row, then FrameCount, each compared as
            /// -1, 0 or 1. For example, (6, 2, 4) sorts before (6, 3, 1) because the rows differ
            /// before FrameCount is reached. A null argument sorts below any instance.
            /// </summary>
            public int CompareTo(SpritesheetLine obj) {
                int result;
                if (this == null) {
                    if (obj == null) {
                        result = 0;
                    } else {
                        result = -1;
                    }
                } else {
                    if (obj == null) {
                        result = 1;
                    } else {
                        int num = this.Hframes;
                        int hframes = obj.Hframes;
                        // The values are compared with > and >= rather than subtracted, so extreme
                        // values such as int.MinValue still get the right sign.
                        int num2 = (num > hframes) ? 1 : ((num >= hframes) ? 0 : -1);
                        if (num2 < 0) {
                            result = num2;
                        } else {
                            if (num2 > 0) {
                                result = num2;
                            } else {
                                num = this.Row;
                                int row = obj.Row;
                                num2 = ((num > row) ? 1 : ((num >= row) ? 0 : -1));
                                if (num2 < 0) {
                                    result = num2;
                                } else {
                                    if (num2 > 0) {
                                        result = num2;
                                    } else {
                                        num = this.FrameCount;
                                        int frameCount = obj.FrameCount;
                                        num2 = ((num > frameCount) ? 1 : ((num >= frameCount) ? 0 : -1));
                                        result = num2;
                                    }
                                }
                            }
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Throws InvalidCastException for an argument of another non-null type.
            /// </summary>
            public int CompareTo(object obj) => this.CompareTo((SpritesheetLine)obj);
            /// <summary>
            /// Same ordering as the typed CompareTo; the comparer argument is not consulted.
            /// </summary>
            public int CompareTo(object obj, IComparer comp) {
                SpritesheetLine spritesheetLine = (SpritesheetLine)obj;
                int result;
                if (this != null) {
                    if (spritesheetLine != null) {
                        int num = this.Hframes;
                        int hframes = spritesheetLine.Hframes;
                        int num2 = (num > hframes) ? 1 : ((num >= hframes) ? 0 : -1);
                        if (num2 < 0) {
                            result = num2;
                        } else {
                            if (num2 > 0) {
                                result = num2;
                            } else {
                                num = this.Row;
                                int row = spritesheetLine.Row;
                                num2 = ((num > row) ? 1 : ((num >= row) ? 0 : -1));
                                if (num2 < 0) {
                                    result = num2;
                                } else {
                                    if (num2 > 0) {
                                        result = num2;
                                    } else {
                                        num = this.FrameCount;
                                        int frameCount = spritesheetLine.FrameCount;
                                        num2 = ((num > frameCount) ? 1 : ((num >= frameCount) ? 0 : -1));
                                        result = num2;
                                    }
                                }
                            }
                        }
                    } else {
                        result = 1;
                    }
                } else {
                    if (spritesheetLine != null) {
                        result = -1;
                    } else {
                        result = 0;
                    }
                }
                return result;
            }
            /// <summary>
            /// Folds frameCount, row and hframes, in that order, into one value. At each step the
            /// field is added to the running value shifted left by 6 plus the running value shifted
            /// right by 2, and then a fixed constant is added. The sums may overflow and wrap in
            /// unchecked arithmetic. Only the three fields feed in, so equal lines give equal
            /// hashes.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) {
                if (this != null) {
                    int num = 0;
                    num = -1640531527 + (this.frameCount + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.row + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.hframes + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(SpritesheetLine))]
            public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Equal when Hframes, Row and FrameCount all match; the comparer is unused because
            /// every field is an int.
            /// </summary>
            public bool Equals(SpritesheetLine obj, IEqualityComparer comp) {
                bool result;
                if (this != null) {
                    if (obj != null) {
                        if (this.Hframes == obj.Hframes) {
                            if (this.Row == obj.Row) {
                                result = (this.FrameCount == obj.FrameCount);
                            } else {
                                result = false;
                            }
                        } else {
                            result = false;
                        }
                    } else {
                        result = false;
                    }
                } else {
                    result = (obj == null);
                }
                return result;
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(SpritesheetLine))]
            public bool Equals(object obj, IEqualityComparer comp) => this.Equals(obj as SpritesheetLine, comp);

            /// <summary>
            /// Parameter order is columns, row, frame count, the same as the constructor.
            /// </summary>
            public static SpritesheetLine create(int cols, int row, int count) {
                return new SpritesheetLine(cols, row, count);
            }

            /// <summary>
            /// Frame index of step index, looping through the row. The row's first frame is Hframes
            /// * Row, and index % FrameCount picks the column. With Hframes 6, Row 2 and FrameCount
            /// 4, step 9 gives 12 + 1 = 13, and step 4 wraps back to 12.
            /// </summary>
            public int Circled(int index)
            => Hframes * Row + index % FrameCount;

            /// <summary>
            /// Converts progress to int with F#'s explicit conversion, chosen at run time for T,
            /// and then loops as Circled does; a float such as 5.7 becomes step 5.
            /// </summary>
            public int Circledf<T>(T progress)
            => this.Circled(LanguagePrimitives.ExplicitDynamic<T, int>(progress));

            /// <summary>
            /// Same as Circledf, but the caller supplies the conversion to int as a function.
            /// </summary>
            public int CircledBy<T>(FSharpFunc<T, int> op_Explicit, T progress)
            => this.Circled(op_Explicit.Invoke(progress));

            /// <summary>
            /// Plays the row once and then holds: steps at or past the last frame clamp to
            /// FrameCount - 1. With Hframes 6, Row 2 and FrameCount 4, step 1 gives 13, and steps
            /// 3, 7 or 100 all give 15. Only the upper end is clamped, and the clamped step still
            /// passes through Circled.
            /// </summary>
            public int OneWay(int index) {
                var max = this.FrameCount - 1;
                var min = index >= max ? max : index;
                return this.Circled(min);
            }

            /// <summary>
            /// Same as OneWay, after the run-time explicit conversion to int that Circledf uses.
            /// </summary>
            public int OneWayf<T>(T progress) {
                return this.OneWay(LanguagePrimitives.ExplicitDynamic<T, int>(progress));
            }

            /// <summary>
            /// Same as OneWay, with a caller-supplied conversion to int.
            /// </summary>
            public int OneWayBy<T>(FSharpFunc<T, int> op_Explicit, T progress) {
                return this.OneWay(op_Explicit.Invoke(progress));
            }

            public bool Equals(SpritesheetLine obj) {
                bool result;
                if (this != null) {
                    if (obj != null) {
                        if (this.Hframes == obj.Hframes) {
                            if (this.Row == obj.Row) {
                                result = (this.FrameCount == obj.FrameCount);
                            } else {
                                result = false;
                            }
                        } else {
                            result = false;
                        }
                    } else {
                        result = false;
                    }
                } else {
                    result = (obj == null);
                }
                return result;
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(SpritesheetLine))]
            public sealed override bool Equals(object obj) => this.Equals(obj as SpritesheetLine);
        }

        /// <summary>
        /// A texture cut into hframes columns and vframes rows. The constructor takes vframes
        /// before hframes, so new Spritesheet(t, 3, 6) means 3 rows of 6 columns.
        /// </summary>
        [Serializable()]
        public sealed class Spritesheet : IEquatable<Spritesheet>, IStructuralEquatable {
            internal Texture2D texture;
            internal int vframes;
            internal int hframes;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Texture2D Texture => texture;
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int Vframes => vframes;
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int Hframes => hframes;

            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(Spritesheet))]
            public Spritesheet(Texture2D texture, int vframes, int hframes) {
                this.texture = texture;
                this.vframes = vframes;
                this.hframes = hframes;
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(Spritesheet))]
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Spritesheet, string>>(new PrintfFormat<FSharpFunc<Spritesheet, string>, Unit, string, string, Spritesheet>("%+A")).Invoke(this);
            /// <summary>
            /// Mixes in hframes, then vframes, then the texture's hash, using the same
            /// shift-and-add step as SpritesheetLine; the texture is hashed through the given
            /// comparer.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) {
                if (this != null) {
                    int num = 0;
                    num = -1640531527 + (this.hframes + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.vframes + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Texture2D>(comp, this.texture) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Equal when the textures are equal under comp and both counts match; the texture is
            /// checked first.
            /// </summary>
            public bool Equals(Spritesheet obj, IEqualityComparer comp) {
                bool result;
                if (this != null) {
                    if (obj != null) {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Texture2D>(comp, this.Texture, obj.Texture)) {
                            if (this.Vframes == obj.Vframes) {
                                result = (this.Hframes == obj.Hframes);
                            } else {
                                result = false;
                            }
                        } else {
                            result = false;
                        }
                    } else {
                        result = false;
                    }
                } else {
                    result = (obj == null);
                }
                return result;
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(Spritesheet))]
            public bool Equals(object obj, IEqualityComparer comp) => this.Equals(obj as Spritesheet, comp);


            /// <summary>
            /// Same checks as the comparer overload, but the textures are compared with F#'s
            /// generic equality in its equivalence-relation form rather than through a supplied
            /// comparer.
            /// </summary>
            public bool Equals(Spritesheet obj) {
                bool result;
                if (this != null) {
                    if (obj != null) {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Texture2D>(this.Texture, obj.Texture)) {
                            if (this.Vframes == obj.Vframes) {
                                result = (this.Hframes == obj.Hframes);
                            } else {
                                result = false;
                            }
                        } else {
                            result = false;
                        }
                    } else {
                        result = false;
                    }
                } else {
                    result = (obj == null);
                }
                return result;
            }
            [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(Spritesheet))]
            public sealed override bool Equals(object obj) => this.Equals(obj as Spritesheet);
        }
    }
}
