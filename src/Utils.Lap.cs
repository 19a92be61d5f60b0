/*
 * Lap holds two disposable groups and releases them together, source first and then current; both
 * must be set before Dispose is called.
 */
using System;
using System.Reactive.Disposables;

namespace Chapter2 {
    
    public static partial class Utils {

        [Serializable()]
        public partial class Lap : IDisposable {
            internal CompositeDisposable source;
            internal CompositeDisposable current;

            public void Dispose() {
                this.source.Dispose();
                this.current.Dispose();
            }
        }
    }
}
