using System.Reactive.Disposables;

namespace Chapter2 {

    public static class Signals {

        /// <summary>
        /// A new set, added to the given one: disposing either disposes it.
        /// </summary>
        public static CompositeDisposable ChildDisposables(CompositeDisposable disposables) {
            var child = new CompositeDisposable();
            disposables.Add(child);
            return child;
        }
    }
}
