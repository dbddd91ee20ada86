/*
 * Gives each derived task type T one shared instance through Instance, built on first access by
 * T's parameterless constructor through a Lazy<T>. Each task also owns a cancellation source that
 * CancelTask signals.
 */
namespace IPO_SO
{
    internal abstract class BaseCycleTask<T> : BaseSingleTask<T> where T : new()
    {
        public bool IsInitialized { get; protected set; }

        public abstract void Initialize();
    }

    internal abstract class BaseSingleTask<T> where T : new()
    {
        // Свойства
        public bool IsWorking { get; protected set; }

        protected System.Threading.CancellationTokenSource CancellationTokenSource { get; set; }

        // Методы
        public static T Instance { get { return lazy.Value; } }

        protected BaseSingleTask()
        {
            UpdateCancellationTokenSource();
        }

        /// <summary>
        /// A cancelled CancellationTokenSource cannot be reset, so a new one must replace it before
        /// the task can run again.
        /// </summary>
        protected void UpdateCancellationTokenSource()
        {
            CancellationTokenSource = new System.Threading.CancellationTokenSource();
        }

        public virtual void CancelTask()
        {
            CancellationTokenSource?.Cancel();
        }

        // Дефиниции
        private static readonly System.Lazy<T> lazy = new System.Lazy<T>(() => new T());

    }
}
