// Stand-in for Zenject's TickableManager and DisposableManager: the game binds one of each in its
// root container and calls Update/LateUpdate every frame and Dispose/LateDispose at shutdown.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class TickableManager
    {
        private readonly List<ITickable> _tickables = new List<ITickable>();
        private readonly List<ILateTickable> _lateTickables = new List<ILateTickable>();

        public void Add(ITickable tickable) => _tickables.Add(tickable);
        public void AddLate(ILateTickable tickable) => _lateTickables.Add(tickable);
        public void Remove(ITickable tickable) => _tickables.Remove(tickable);
        public void RemoveLate(ILateTickable tickable) => _lateTickables.Remove(tickable);

        /// <summary>
        /// A tickable removed while ticking (a disposed context) is not ticked again.
        /// </summary>
        public void Update()
        {
            // Tickables are ticked in the order they were added, whereas Zenject's TickableManager
            // sorts them by the execution priority bound for their type.
            foreach (var tickable in _tickables.ToArray())
            {
                if (_tickables.Contains(tickable)) tickable.Tick();
            }
        }

        public void LateUpdate()
        {
            foreach (var tickable in _lateTickables.ToArray())
            {
                if (_lateTickables.Contains(tickable)) tickable.LateTick();
            }
        }
    }

    public class DisposableManager
    {
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private readonly List<ILateDisposable> _lateDisposables = new List<ILateDisposable>();

        public void Add(IDisposable disposable) => _disposables.Add(disposable);
        public void AddLate(ILateDisposable disposable) => _lateDisposables.Add(disposable);
        public void Remove(IDisposable disposable) => _disposables.Remove(disposable);

        public void Dispose()
        {
            foreach (var disposable in _disposables.ToArray()) disposable.Dispose();
            _disposables.Clear();
        }

        public void LateDispose()
        {
            foreach (var disposable in _lateDisposables.ToArray()) disposable.LateDispose();
            _lateDisposables.Clear();
        }
    }
}
