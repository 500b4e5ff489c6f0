using System;

namespace ConfigurationApp.Utilities.Logging.LogProviders
{
#if LIBLOG_PROVIDERS_ONLY
    public
#else
    internal
#endif
    class DisposableAction : IDisposable
    {
        private readonly Action _onDispose;

        public DisposableAction(Action onDispose = null)
        {
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            _onDispose?.Invoke();
        }
    }
}
