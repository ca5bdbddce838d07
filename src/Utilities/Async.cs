/*
 * Gives callback-based one-shot results: Wait stores callbacks until Complete runs, then Complete
 * calls them in the order they were added, and Async<T> also keeps the result for later waiters.
 * AsyncResponse pairs a success flag with error text.
 */
using System;
using System.Collections.Generic;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A result that completes later. Waiting before completion stores the callback; waiting after
    /// completion calls it at once. Every waiter is called.
    /// </summary>
    public class Async
    {
        private readonly List<Action> _waiters = new List<Action>();
        private bool _isCompleted;

        public static Async MakePrecompleted()
        {
            var async = new Async();
            async.Complete();
            return async;
        }

        /// <summary>
        /// A second Complete calls no one again, since the list was emptied and later waits ran at
        /// once; in Async&lt;T&gt; it only replaces the stored result.
        /// </summary>
        public void Complete()
        {
            _isCompleted = true;
            // Copying and then clearing before the calls means a callback that waits on this
            // object again runs at once instead of changing the list being looped over.
            var waiters = _waiters.ToArray();
            _waiters.Clear();
            foreach (var waiter in waiters)
            {
                waiter.SafeInvoke();
            }
        }

        public void Wait(Action callback)
        {
            if (_isCompleted)
            {
                // A null callback is ignored here and, when stored, skipped at completion.
                callback.SafeInvoke();
                return;
            }

            _waiters.Add(callback);
        }
    }

    /// <summary>
    /// An Async that completes with a result, handed to every waiter.
    /// </summary>
    public class Async<T>
    {
        private readonly List<Action<T>> _waiters = new List<Action<T>>();
        private bool _isCompleted;
        private T _result;

        public static Async<T> MakePrecompleted(T result)
        {
            var async = new Async<T>();
            async.Complete(result);
            return async;
        }

        public void Complete(T result)
        {
            _result = result;
            _isCompleted = true;
            var waiters = _waiters.ToArray();
            _waiters.Clear();
            foreach (var waiter in waiters)
            {
                waiter.SafeInvoke(result);
            }
        }

        public void Wait(Action<T> callback)
        {
            if (_isCompleted)
            {
                callback.SafeInvoke(_result);
                return;
            }

            _waiters.Add(callback);
        }
    }

    public struct AsyncResponse
    {
        public bool success;
        public string error;

        public AsyncResponse(bool success, string error)
        {
            this.success = success;
            this.error = error;
        }
    }
}
