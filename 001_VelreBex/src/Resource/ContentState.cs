/*
 * Value-type snapshot of a resource's content, error, load state and flags. Each Set method copies
 * the struct, changes the copy and returns it, so callers must assign the result. Update pairs the
 * previous snapshot with the new one for change notifications.
 */
using System;
using VelreBex.Request;

namespace VelreBex.Resource
{
    public struct ContentState<T> : IEquatable<ContentState<T>> where T : class, IResponse
    {
        public T Content { get; set; }
        public System.Exception Exception { get; set; }
        public State State { get; set; }

        public bool IsInvalidated { get; set; }
        public bool IsUserInitiated { get; set; }

        public ContentState<T> SetState(State state, bool invalidated = false)
        {
            var newState = this;
            newState.State = state;
            // Invalidation is sticky: it stays set until SetContent is called with revalidate
            // true.
            newState.IsInvalidated = invalidated || newState.IsInvalidated;
            return newState;
        }

        public ContentState<T> SetContent(T content, bool revalidate)
        {
            var newState = this;
            newState.Content = content;
            if (revalidate)
            {
                newState.IsInvalidated = false;
                newState.IsUserInitiated = false;
            }

            return newState;
        }

        public ContentState<T> SetUserInitiated(bool isUserInitiated)
        {
            var newState = this;
            newState.IsUserInitiated = isUserInitiated;
            return newState;
        }

        public bool Equals(ContentState<T> other)
        {
            // The two flags are ignored, so snapshots that differ only in them count as equal.
            return ReferenceEquals(Content, other.Content) && ReferenceEquals(Exception, other.Exception) &&
                   State == other.State;
        }

        public struct Update
        {
            public Update(ContentState<T>? oldState, ContentState<T> newState)
            {
                Old = oldState;
                New = newState;
            }

            /// <summary>
            /// Null when no earlier snapshot is given.
            /// </summary>
            public ContentState<T>? Old { get; }
            public ContentState<T> New { get; }
        }
    }
}
